/*
 * Scene kinds numbered from 1, so zero matches no member.
 */
namespace Elrenex.Core.Fusion.SceneLoader
{

    public enum SceneType
    {
        SERVER = 1, CLIENT = 2, INTRO = 3, LOGIN = 4, LOBBY = 5, LOADING = 6, IN_GAME = 7, FALL_BACK = 8
    }
}
