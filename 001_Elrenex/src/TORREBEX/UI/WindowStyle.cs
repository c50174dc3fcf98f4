namespace TORREBEX.UI
{
    /// <summary>
    /// Enumate different display styles for a Window
    /// </summary>
    public enum WindowStyle
    {
        /// <summary>
        /// Window with no backdrop and no scrim, but rounded corners
        /// </summary>
        Normal,

        /// <summary>
        /// Window that appears modally with a scrim behind it and a backdrop
        /// </summary>
        Modal,

        /// <summary>
        /// Window that appears modaless with a scrim behind it and a backdrop
        /// next to a trigger button, there is a windows cascase effect above
        /// the Window being created
        /// </summary>
        Popup
    }
}
