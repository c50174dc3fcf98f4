namespace RENLELOR.Features.Popups
{
    /// <summary>
    /// This is a separate type from the same-named enum in RENLELOR.Features.Screens, so convert by
    /// cast only.
    /// </summary>
    public enum AlertType
    {
        Success,
        Warning,
        Error
    }
}
