/*
 * Combinable XR input-state flags from bit 1 to bit 4; none equals zero.
 */
using System;

namespace Elrenex.Features.Client.XR.Input
{
    [Flags]
    public enum InputState
    {
        GRAB_HOLD           =  1 << 1,
        TELEPORT_MODE       =  1 << 2,
        GRABBED_OBJECT_HOLD =  1 << 3,
        OCCULUS_CONTROLS    =  1 << 4
    }
}
