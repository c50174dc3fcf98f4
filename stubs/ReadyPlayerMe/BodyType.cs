// Stand-in for Ready Player Me's BodyType.
namespace ReadyPlayerMe.Core
{
    public enum BodyType { None, FullBody, HalfBody, FullBodyXR }
}
