/*
 * Button indexes from Jump at zero to Aiming at six.
 */
using UnityEngine;

namespace Elrenex.Shared.Network.Player.Input
{
    public enum InputButton
    {
        Jump = 0,
        Swim = 1,
        Fly = 2,
        Crouch = 3,
        Sprint = 4,
        ThirdPerson = 5,
        Aiming = 6,
    }
}
