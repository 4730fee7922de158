using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using wsDnfService.Services.Protection;
using uint32_t = System.UInt32;
using uint64_t = System.UInt64;


namespace wsDnfService.Native
{
    public class CameraNative
    {

        /// <summary>
        /// These layouts are marshalled to and from the filter port as they stand, so their field
        /// order and types must stay as they are.
        /// </summary>
        public struct FILTER_MESSAGE_HEADER
        {
            public uint32_t replyLength;
            /// <summary>
            /// The message id pairs a reply with the message it answers.
            /// </summary>
            public uint64_t messageId; // filled in by caller.
        }

        internal struct PE_NOTIFICATION
        {
            internal ACCESS_TYPE AccessRule;

            /// <summary>
            /// The path is marshalled as a pointer to a UTF-16 string, not an inline buffer.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            internal String Path;
        }

        internal struct PE_NOTIFICATION_NO_PATH
        {
            internal ACCESS_TYPE AccessRule;
        }

        public struct FILTER_REPLY_HEADER
        {
            public uint32_t Status;
            public uint64_t MessageId;
        }

        /// <summary>
        /// The values start at 0 and run in order, and they are sent as raw integers, so adding or
        /// reordering members changes what the driver receives.
        /// </summary>
        public enum COMMAND_CODE
        {
            BLOCK_PATH_TEMPORARILY = 0,
            BLOCK_PATH,
            ALLOW_PATH_TEMPORARILY,
            ALLOW_PATH,
            FORGET_PATH,
            FORGET_ALL_PATHS,
            BLOCK_UNKNOWN,
            ALLOW_UNKNOWN,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CONTROLLER_COMMAND_MESSAGE_WITHOUT_STRING
        {
            public COMMAND_CODE CommandCode;
        }


        [DllImport("FltLib")]
        public static extern uint32_t FilterConnectCommunicationPort([MarshalAs(UnmanagedType.LPWStr)] String portName, uint32_t options, IntPtr context, uint32_t sizeOfContext, IntPtr securityAttributes, out SafeFileHandle portPtr);

        [DllImport("FltLib")]
        public static extern uint32_t FilterSendMessage(SafeFileHandle port, IntPtr inBufferPtr, uint32_t inBufferSize, IntPtr outBufferPtr, uint32_t outBufferSize, out uint32_t bytesReturned);

        /// <summary>
        /// The overlapped pointer allows the wait to run asynchronously, so CancelIo can release
        /// it.
        /// </summary>
        [DllImport("FltLib")]
        public static extern uint32_t FilterGetMessage(SafeFileHandle port, IntPtr messageBufferPtr, int messageBufferSize, IntPtr overlapped);

        // Leaving thread affinity calls before calling CancelIo leaves the IO in a dirty
        // state but seems to be the only way to cause the IO to be released from driver
        // and user mode immediately so that we can exit the thread. The thread affinity
        // call must originate on a background monitoring thread because COM has an issue
        // where it cannot fully clean up the event source if the monitoring thread is
        // cancelled while the main thread is in a message loop
        [DllImport("Kernel32", SetLastError = true)]
        public static extern bool CancelIo(SafeFileHandle handle);
    }
}
