namespace Fusion.XR.Shared
{
    /// <summary>
    /// To detect if a hand controller should vibrate on contact
    /// Used to vibrate on <see cref="StereoStickCasePlugHandler"/> and when let a <see cref="StereoStickCaseCassetteHandler"/>
    /// </summary>
    public interface IContactHandler
    {
        /// <summary>
        /// Getter only: callers cannot toggle contact handling through this interface.
        /// </summary>
        bool IsHandlingContact { get; }
    }
}
