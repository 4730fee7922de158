using System;
using System.Runtime.InteropServices;

namespace wsDnfService.Native
{
    internal class DnsLibNative
    {
        /// <summary>
        /// Takes a raw packet buffer and its length and returns a native pointer; how that memory
        /// is encoded and owned is set by the native library.
        /// </summary>
        [DllImport("dnslib.dll", EntryPoint = "GetDomain", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetDomain(IntPtr m_buf, int m_len);

        /// <summary>
        /// Writes a response code into the packet buffer in place, given the buffer and its length.
        /// </summary>
        [DllImport("dnslib.dll", EntryPoint = "SetRCode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetRCode(IntPtr m_buf, int m_len, uint code);
    }
}
