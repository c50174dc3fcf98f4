// Stand-in for Fusion's NetworkInput: holds the input a callback set for this frame.
namespace Fusion
{
    public class NetworkInput
    {
        internal object Value;

        public bool Set<T>(T input) where T : struct, INetworkInput
        {
            Value = input;
            return true;
        }

        public bool TryGet<T>(out T input) where T : struct, INetworkInput
        {
            if (Value is T t)
            {
                input = t;
                return true;
            }
            input = default;
            return false;
        }
    }
}
