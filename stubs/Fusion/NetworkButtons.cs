// Stand-in for Fusion's NetworkButtons: button states as bits, with press detection against the previous tick.
using System;

namespace Fusion
{
    public struct NetworkButtons : INetworkStruct
    {
        public int Bits;

        public bool IsSet<T>(T button) where T : struct, Enum => (Bits & (1 << Convert.ToInt32(button))) != 0;

        public void Set<T>(T button, bool state) where T : struct, Enum
        {
            int mask = 1 << Convert.ToInt32(button);
            Bits = state ? Bits | mask : Bits & ~mask;
        }

        public bool WasPressed<T>(NetworkButtons previous, T button) where T : struct, Enum => IsSet(button) && !previous.IsSet(button);

        public bool WasReleased<T>(NetworkButtons previous, T button) where T : struct, Enum => !IsSet(button) && previous.IsSet(button);
    }
}
