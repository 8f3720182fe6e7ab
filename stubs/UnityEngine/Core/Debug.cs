// Stand-in for Unity's UnityEngine.Debug: one line per message on standard output ("Warning: " and
// "Error: " prefixes); LogWritten (host API, not Unity's) lets a host or test watch the log.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
        Full = 2
    }

    public static class Debug
    {
        public static event Action<LogType, string> LogWritten;

        public static void Log(object message, Object context = null) => Write(LogType.Log, "", message);
        public static void LogWarning(object message, Object context = null) => Write(LogType.Warning, "Warning: ", message);
        public static void LogError(object message, Object context = null) => Write(LogType.Error, "Error: ", message);

        public static void LogException(Exception exception, Object context = null)
        {
            string[] frames = (exception.StackTrace ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            string where = frames.Length > 0 ? " (" + string.Join(" < ", frames, 0, Math.Min(3, frames.Length)) + ")" : "";
            Console.Out.WriteLine("Error: " + exception.GetType().Name + ": " + exception.Message + where);
            LogWritten?.Invoke(LogType.Exception, exception.ToString());
        }

        /// <summary>
        /// Empty in this stub: nothing is drawn, whereas Unity draws the line in the Scene view for
        /// the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }

        static void Write(LogType type, string prefix, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.Out.WriteLine(prefix + text.Replace('\n', ' ').Replace("\r", ""));
            LogWritten?.Invoke(type, text);
        }
    }
}
