/*
 * Holds what is known about one packet: whether it came over TCP, the domain names it carries, and
 * a native buffer pointer, all set once by the constructor.
 */
using System;

namespace wsDnfService.Data
{
    internal class PacketMetadata
    {
        public bool IsTcp { get; }
        public nint ResolvedBuffer { get; }
        public string[] Domains { get; }

        public PacketMetadata(bool isTcp, string[] domains, nint buffer)
        {
            this.IsTcp = isTcp;
            this.Domains = domains;
            this.ResolvedBuffer = buffer;
        }
    }
}
