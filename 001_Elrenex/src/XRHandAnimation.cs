/*
 * Two enums naming the same four hand animations, None through Grab.
 */
using UnityEngine;
using UnityEngine.Serialization;

public enum XRHandAnimationType
{
    None,
    Hold,
    Pinch,
    Grab
}

public enum XRHandAnimation
{
    None, Hold, Pinch, Grab
}
