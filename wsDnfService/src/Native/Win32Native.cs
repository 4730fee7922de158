/*
 * Exposes the kernel32 memory-move routine, which copies count bytes between native pointers and
 * allows the two ranges to overlap.
 */
using System;
using System.Runtime.InteropServices;

namespace wsDnfService.Native
{
    public class Win32Native
    {
        [DllImportAttribute("kernel32", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);
    }
}
