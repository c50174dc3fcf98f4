/*
 * Holds one set of input action references for head and hand position, rotation and tracking, plus
 * movement and turn actions, so components can share one configured asset.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Lets instances be created from the Assets create menu under PlayerAction.
/// </summary>
[CreateAssetMenu(fileName = "XRIPlayerActionProfiles", menuName = "PlayerAction/XRIPlayerActionProfiles")]
public class XRIPlayerActionProfiles : ScriptableObject
{
	public InputActionReference XRILeftHandLocomotionMove;
	public InputActionReference XRILeftHandPosition;
	public InputActionReference XRILeftHandRotation;
	public InputActionReference XRIRightHandLocomotionSnapTurn;
	public InputActionReference XRIRightHandPosition;
	public InputActionReference XRIRightHandRotation;
	public InputActionReference XRIHeadPosition;
	public InputActionReference XRIHeadRotation;
	public InputActionReference XRILeftHandIsTracked;
	public InputActionReference XRIRightHandIsTracked;
}
