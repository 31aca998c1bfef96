// Stand-in for UnityEngine.Debug and UnityEngine.StackTraceUtility: writes the log to the console and to the log file at Application.consoleLogPath
// (a new one each run, as the player starts one) and raises Application.logMessageReceived; drawing calls draw nothing.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>
        /// Fixed at false, as in a release player, whereas Unity reports true in development builds
        /// and in the editor.
        /// </summary>
        public static bool isDebugBuild => false;

        static readonly object s_Lock = new object();
        static string s_LogFile;

        static void ToLogFile(string line)
        {
            lock (s_Lock)
            {
                string path = Application.consoleLogPath;
                if (path != s_LogFile) File.WriteAllText(s_LogFile = path, "");
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string stackTrace = type == LogType.Error ? Environment.StackTrace : "";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            ToLogFile(type == LogType.Log ? text : type + ": " + text);
            Application.RaiseLog(text, stackTrace, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            string text = exception.GetType().Name + ": " + exception.Message;
            Console.WriteLine("Exception: " + exception);
            ToLogFile("Exception: " + exception);
            Application.RaiseLog(text, exception.StackTrace ?? "", LogType.Exception);
        }

        // The editor's pause and scene-view lines: there is no editor and nothing is drawn.
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() => Environment.StackTrace;
    }
}
