/*
 * Playlist repeat modes; Off is zero and therefore the default.
 */
namespace Elrenex._App.Core._Shared.WORLD_PLAYLIST.Scripts
{
    public enum RepeatMode
    {
        Off,
        RepeatOne,
        RepeatAll
    }
}
