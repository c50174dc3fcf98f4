// Stand-in for Ready Player Me's OutfitGender.
namespace ReadyPlayerMe.Core
{
    public enum OutfitGender { None, Masculine, Feminine }
}
