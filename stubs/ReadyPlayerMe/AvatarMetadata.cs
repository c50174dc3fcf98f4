// Stand-in for Ready Player Me's AvatarMetadata: what the loader learned about an avatar.
namespace ReadyPlayerMe.Core
{
    public class AvatarMetadata
    {
        public OutfitGender OutfitGender;
        public BodyType BodyType = BodyType.FullBody;
    }
}
