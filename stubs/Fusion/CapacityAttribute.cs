// Stand-in for Fusion's [Capacity]: the length of a networked collection or string.
namespace Fusion
{
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field)]
    public class CapacityAttribute : System.Attribute
    {
        public int Length { get; }

        public CapacityAttribute(int length) => Length = length;
    }
}
