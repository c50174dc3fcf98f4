// Stand-in for Fusion's [OnChangedRender]: names the method the runner calls when the property's value changes.
namespace Fusion
{
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class OnChangedRenderAttribute : System.Attribute
    {
        public string MethodName { get; }

        public OnChangedRenderAttribute(string methodName) => MethodName = methodName;
    }
}
