/*
 * Combinable XR action flags starting at bit 1 (value 2); no member equals zero.
 */
using System;

namespace Elrenex.Features.Client.XR.Input
{
    [Flags]
    public enum InputAction
    {
        GRAB           =  1 << 1,
        DROP           = 1 << 2,
        TELEPORT       = 1 << 3,
        GRABBED_OBJECT_ACTION       = 1 << 4,
        USE       = 1 << 5
    }
}
