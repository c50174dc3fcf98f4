/*
 * Player actions play, pause and stop, plus Unknow at 3.
 */
namespace Elrenex.Core.Fusion.Player.Info
{
    public enum ActionType
    {
        PLAY = 0, PAUSE = 1, STOP = 2 ,Unknow = 3
    }
}
