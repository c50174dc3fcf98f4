namespace TORREBEX.UI
{
    /// <summary>
    /// Represents possible states of Window components (in the Window enum)
    /// </summary>
    public enum UIState
    {
        /// <summary>
        /// Initialized but outside railing and not active
        /// </summary>
        Inactive,

        /// <summary>
        /// Awake has been called, but it can still straddle railing boundary 
		/// with no Shape Controllers on the component the Renderer isn't showing
        /// </summary>
        Initialized,

        /// <summary>
        /// This component has been actively Shown (Arc or Shape will be showing on RenderComponent)
        /// Via an Easer, a WindowCascadeController or a WindowController or some
        /// other means, or it Starts in this state
        /// </summary>
        Showing,

        /// <summary>
        /// Same as showing, but a Hideing Easer has taken it over
        /// </summary>
        Hiding,

        /// <summary>
        /// OnDestroy has been called, no event message should be sent.
        /// </summary>
        Destroyed,
    }
}
