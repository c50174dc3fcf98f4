// Stand-in for Fusion's [NetworkStructWeaved]: the weaver's word size of a struct; no effect here.
namespace Fusion
{
    [System.AttributeUsage(System.AttributeTargets.Struct | System.AttributeTargets.Class)]
    public class NetworkStructWeavedAttribute : System.Attribute
    {
        public int WordCount { get; }

        public NetworkStructWeavedAttribute(int wordCount) => WordCount = wordCount;
    }
}
