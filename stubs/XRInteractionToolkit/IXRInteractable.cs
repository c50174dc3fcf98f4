// Stand-in for the XR Interaction Toolkit's IXRInteractable: something an interactor can hover.
namespace UnityEngine.XR.Interaction.Toolkit
{
    public interface IXRInteractable
    {
        Transform transform { get; }
    }
}
