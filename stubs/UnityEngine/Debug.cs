// Stand-in for UnityEngine.Debug: logs go through Debug.unityLogger (its handler can be replaced, as in Unity) to the
// console and Application.logMessageReceived; drawing calls do nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Lock = new object();
        /// <summary>
        /// Always true here; Unity gives false in a player built without the development option.
        /// </summary>
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }
        public static ILogger unityLogger { get; } = new Logger(new DebugLogHandler());

        internal static void Write(LogType type, string message, string stackTrace)
        {
            lock (s_Lock)
            {
                var prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[Warning] " : type == LogType.Exception ? "[Exception] " : type == LogType.Assert ? "[Assert] " : "[Error] ";
                Console.WriteLine(prefix + message);
                if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.WriteLine(stackTrace);
            }
            Application.RaiseLog(message, stackTrace ?? "", type);
        }

        static ILogger L => unityLogger;

        public static void Log(object message) => L.Log(LogType.Log, message);
        public static void Log(object message, Object context) => L.Log(LogType.Log, message, context);
        public static void LogFormat(string format, params object[] args) => L.LogFormat(LogType.Log, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => L.LogFormat(LogType.Log, context, format, args);
        /// <summary>
        /// logOptions is ignored, so NoStacktrace has no effect here as it has in Unity.
        /// </summary>
        public static void LogFormat(LogType logType, LogOption logOptions, Object context, string format, params object[] args) => L.LogFormat(logType, context, format, args);
        public static void LogWarning(object message) => L.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => L.Log(LogType.Warning, message, context);
        public static void LogWarningFormat(string format, params object[] args) => L.LogFormat(LogType.Warning, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => L.LogFormat(LogType.Warning, context, format, args);
        public static void LogError(object message) => L.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => L.Log(LogType.Error, message, context);
        public static void LogErrorFormat(string format, params object[] args) => L.LogFormat(LogType.Error, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => L.LogFormat(LogType.Error, context, format, args);
        public static void LogException(Exception exception) => L.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => L.LogException(exception, context);
        public static void LogAssertion(object message) => L.Log(LogType.Assert, message);
        public static void LogAssertion(object message, Object context) => L.Log(LogType.Assert, message, context);
        public static void LogAssertionFormat(string format, params object[] args) => L.LogFormat(LogType.Assert, format, args);

        /// <summary>
        /// No Conditional attribute, so these asserts always run; Unity's Debug.Assert calls are
        /// removed unless UNITY_ASSERTIONS is defined.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) L.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) L.Log(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) L.Log(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) L.Log(LogType.Assert, message, context); }
        public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) L.LogFormat(LogType.Assert, format, args); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        /// <summary>
        /// Unity's Break pauses the editor; this does nothing.
        /// </summary>
        public static void Break() { }
        public static void ClearDeveloperConsole() { }
    }
}
