// Stand-in for Fusion's [Networked]: marks a property the in-process runner treats as networked state.
namespace Fusion
{
    [System.AttributeUsage(System.AttributeTargets.Property | System.AttributeTargets.Field)]
    public class NetworkedAttribute : System.Attribute
    {
        public string Default { get; set; }
    }
}
