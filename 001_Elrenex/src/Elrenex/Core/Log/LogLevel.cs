namespace Elrenex.Core.Log
{
    /// <summary>
    /// Defines the severity level of a log message.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Informational message.
        /// </summary>
        Info,

        /// <summary>
        /// Warning message indicating potential issue.
        /// </summary>
        Warning,

        /// <summary>
        /// Error message indicating a problem.
        /// </summary>
        Error
    }
}
