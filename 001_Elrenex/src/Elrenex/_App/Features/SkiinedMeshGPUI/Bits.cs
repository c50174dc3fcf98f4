/* Utility class for bit operations in unity */
namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public static class Bits
    {
        /// <summary>
        /// Set Bit at specified index
        /// </summary>
        /// <param name="val">Number Bits you want to Change.</param>
        /// <param name="index">Which Location of 32 bit you want to Change.</param>
        /// <param name="value">Value you want to set at index.</param>
        /// <returns>Returns the changed number.</returns>
        public static int SetBit(int val, int index, bool value)
        {
            // Clearing ANDs with the inverted mask, e.g. SetBit(0b1011, 1, false) gives 0b1001.
            if (value == false)
                return val & (~(1 << index));
            // C# masks an int shift count to 5 bits, so index 32 acts as 0; index 31 is the sign
            // bit.
            return val | (1 << index);
        }

        /// <summary>
        /// It returns the state of bit.
        /// </summary>
        /// <param name="val">32 bit number in which you want to check.</param>
        /// <param name="index">index you want to check.</param>
        public static bool GetBit(int val, int index)
        {
            return ((val & (1 << index)) != 0);
        }
    }
}
