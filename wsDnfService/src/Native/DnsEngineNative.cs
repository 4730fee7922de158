// dnsEngineNative
using System;
using System.Runtime.InteropServices;

namespace wsDnfService.Native
{
    public class DnsEngineNative
    {
        /// <summary>
        /// The engine passes a buffer and its length; the handler can write a response pointer and
        /// length back through the ref clResponse.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RequestHandlerCallback(IntPtr m_buf, int m_len, ref CL_RESPONSE clResponse);

        /// <summary>
        /// Second callback, receiving only a buffer pointer; it is registered together with the
        /// request handler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ActualFreeBufferHandlerCallback(IntPtr m_buf);

        /// <summary>
        /// Pointer-and-length pair that the request handler fills in for the engine.
        /// </summary>
        public struct CL_RESPONSE
        {
            public IntPtr m_buf;
            public int m_len;
        }

        [DllImport("wsDnfEngine.dll", EntryPoint = "StartEngine")]
        public static extern int StartEngine();

        /// <summary>
        /// The marshaller does not keep delegates passed here alive, so managed code must hold
        /// references to both for as long as the engine may call them.
        /// </summary>
        [DllImport("wsDnfEngine.dll", EntryPoint = "RegisterCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RegisterCallback(RequestHandlerCallback reqHandler, ActualFreeBufferHandlerCallback freeBufferCallback);

        /// <summary>
        /// A bool parameter marshals by default as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("wsDnfEngine.dll", EntryPoint = "SetFilteringState")]
        public static extern int SetFilteringState(bool state);

        [DllImport("wsDnfEngine.dll", EntryPoint = "StopEngine")]
        public static extern int StopEngine();
    }
}
