// Stand-in for XRI's TeleportationArea: a surface a player may teleport onto; the layers are kept, no teleport runs.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public class TeleportationArea : MonoBehaviour
    {
        public InteractionLayerMask interactionLayers { get; set; } = -1;
    }
}
