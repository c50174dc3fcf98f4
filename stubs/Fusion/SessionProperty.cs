// Stand-in for Fusion's SessionProperty: a plain session property value.
namespace Fusion
{
    public class SessionProperty
    {
        public object PropertyValue;

        public static implicit operator SessionProperty(int value) => new SessionProperty { PropertyValue = value };
        public static implicit operator SessionProperty(string value) => new SessionProperty { PropertyValue = value };
        public static implicit operator SessionProperty(bool value) => new SessionProperty { PropertyValue = value };
    }
}
