namespace Fusion.XR.Shared
{
    /// <summary>
    /// Interface to get the Hand representation handler (public MonoBehaviour, which let change the hand representation)
    /// </summary>
    public interface IHandRepresentationHandler
    {
        /// <summary>
        /// Takes no arguments, so the implementer alone decides which material counts as initial.
        /// </summary>
        void RestoreHandInitialMaterial();
    }
}
