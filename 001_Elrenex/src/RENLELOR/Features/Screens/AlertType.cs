namespace RENLELOR.Features.Screens
{
    /// <summary>
    /// This is a separate type from the same-named enum in RENLELOR.Features.Popups, so only a cast
    /// converts between them.
    /// </summary>
    public enum AlertType
    {
        Success,
        Warning,
        Error
    }
}
