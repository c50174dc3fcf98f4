/*
 * Lists three mouse buttons and five movement actions as networked player inputs.
 */
namespace Example.ExpertMovement{
	public enum NetPlayerInputType
	{
        LMB,
        RMB,
        MMB,
        Jump,
        Dash,
        Sprint,
        Swim,
        Fly
	}
}
