namespace Fusion.XR.Shared.Touch
{
    /// <summary>
    /// Interface to determine if a <see cref="Toucher"/> (like hands) is touching this element
    /// </summary>
    public interface ITouchable 
    {
        /// <summary>
        /// The toucher start touching the element
        /// </summary>
        /// <param name="toucher"></param>
        void OnToucherContactStart(Toucher toucher);
        
        /// <summary>
        /// The toucher is still touching this element
        /// </summary>
        /// <param name="toucher"></param>
        void OnToucherStay(Toucher toucher);

        /// <summary>
        /// Stop touching
        /// </summary>
        /// <param name="toucher"></param>
        void OnToucherContactEnd(Toucher toucher);
       
        
    }
}
