// Stand-in for UnityEngine.Debug: messages to the console (Log to stdout, warnings and errors to stderr), also raised as Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        private static void Write(LogType type, string message, string stackTrace = "")
        {
            switch (type)
            {
                case LogType.Log:
                    Console.Out.WriteLine(message);
                    break;
                case LogType.Warning:
                    Console.Error.WriteLine("Warning: " + message);
                    break;
                default:
                    Console.Error.WriteLine((type == LogType.Exception ? "Exception: " : "Error: ") + message);
                    break;
            }
            Application.RaiseLog(message, stackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        /// <summary>
        /// This stub drops the context argument. In Unity, the context links the console entry to
        /// that object in the Editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.ToString(), exception.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
            // Scene-view gizmo: nothing to draw.
        }
    }
}
