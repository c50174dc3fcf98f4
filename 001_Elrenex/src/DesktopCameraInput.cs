using UnityEngine;

/// <summary>
/// What the desktop camera needs from the player each LateUpdate.
/// </summary>
public struct DesktopCameraInput
{
    public float HeadHeight;
    public bool IsCrouching;
    public bool IsFly;
    public bool IsSwim;
    public Vector3 PlayerPosition;
    public float CharacterBodyYaw;
    public float Yaw;
    public float Pitch;
    public float TpDistance;
    public bool IsThirdPerson;
}
