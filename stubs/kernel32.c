/*
 * Stand-in for the one kernel32.dll export the service calls, for Mono on Linux:
 * Win32Native.CopyMemory, whose entry point is RtlMoveMemory. It copies count bytes, overlapping
 * or not. The import names "kernel32" without ".dll" (Windows adds it), because Mono's own map of
 * "kernel32.dll" sends every entry of that name to Mono itself, which has no RtlMoveMemory.
 */
#include <string.h>

void RtlMoveMemory(void *dest, const void *src, unsigned int count)
{
    memmove(dest, src, count);
}
