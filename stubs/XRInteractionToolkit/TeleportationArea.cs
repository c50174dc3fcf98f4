// Stand-in for the XR Interaction Toolkit's TeleportationArea: a surface teleports may land on, on the given interaction layers.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public class TeleportationArea : XRBaseInteractable
    {
        public int interactionLayers { get; set; } = -1;
    }
}
