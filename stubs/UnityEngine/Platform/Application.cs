// Stand-in for UnityEngine.Application and UnityEngine.CrashReport: paths under the user-data folder (env GAME_USERDATA, ./userdata by default), the log event, and a quit flag the host's frame loop reads.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }

    public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Portuguese = 28, Russian = 30, Spanish = 34, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // Set by Quit (and ForceCrash); the host stops running frames once it is true.
        public static bool IsQuitting { get; private set; }

        internal static string UserDataPath => Folder(Environment.GetEnvironmentVariable("GAME_USERDATA") ?? "./userdata");

        static string Folder(string path)
        {
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }

        public static string dataPath => Folder(Path.Combine(UserDataPath, "Data"));
        public static string persistentDataPath => UserDataPath;
        public static string streamingAssetsPath => Folder(Path.Combine(UserDataPath, "Data", "StreamingAssets"));
        public static string temporaryCachePath => Folder(Path.Combine(UserDataPath, "Temp"));
        // The player's log file, which Debug writes to.
        public static string consoleLogPath => UserDataPath + "/Player.log";

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        // A local network, on which the online services' stand-ins answer.
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                switch (culture.TwoLetterISOLanguageName)
                {
                    case "zh": return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "ja": return SystemLanguage.Japanese;
                    case "pt": return SystemLanguage.Portuguese;
                    case "ru": return SystemLanguage.Russian;
                    case "es": return SystemLanguage.Spanish;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        public static void Quit() => IsQuitting = true;

        // A crash ends the run as a quit does; the stand-in does not kill the process.
        public static void ForceCrash(int mode)
        {
            Debug.LogError("Application.ForceCrash(" + mode + ")");
            File.WriteAllText(CrashReport.FilePath, "Application.ForceCrash(" + mode + ") at " + DateTime.Now);
            IsQuitting = true;
        }

        // No browser here: the address is only logged.
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    // The report of the last run's crash (ForceCrash writes it to crash.txt in the user-data folder), until removed.
    public sealed class CrashReport
    {
        internal static string FilePath => Path.Combine(Application.UserDataPath, "crash.txt");

        public readonly string text;

        CrashReport(string text) { this.text = text; }

        public static CrashReport lastReport => File.Exists(FilePath) ? new CrashReport(File.ReadAllText(FilePath)) : null;
        public static void RemoveAll() => File.Delete(FilePath);
    }
}
