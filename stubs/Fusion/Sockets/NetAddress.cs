// Stand-in for Fusion.Sockets' NetAddress: an address and port, never opened.
namespace Fusion.Sockets
{
    public struct NetAddress
    {
        /// <summary>
        /// Plain text here; Fusion's NetAddress stores the address in binary form.
        /// </summary>
        public string Address;
        public ushort Port;

        public static NetAddress Any(ushort port = 0) => new NetAddress { Address = "0.0.0.0", Port = port };

        public static NetAddress CreateFromIpPort(string ip, ushort port) => new NetAddress { Address = ip, Port = port };

        public static NetAddress LocalhostIPv4(ushort port = 0) => new NetAddress { Address = "127.0.0.1", Port = port };

        public override string ToString() => $"{Address}:{Port}";
    }
}
