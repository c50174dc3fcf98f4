// Stand-in for Unity's default log handler: hands on to Debug's console writer.
using System;

namespace UnityEngine
{
    internal sealed class DebugLogHandler : ILogHandler
    {
        /// <summary>
        /// Ignores context, which Unity's console uses to select the object.
        /// </summary>
        public void LogFormat(LogType logType, Object context, string format, params object[] args) => Debug.Write(logType, args == null || args.Length == 0 ? format : string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args), null);
        public void LogException(Exception exception, Object context)
            => Debug.Write(LogType.Exception, exception == null ? "Null" : $"{exception.GetType().FullName}: {exception.Message}", exception?.ToString());
    }
}
