// Stand-in for UnityEngine.Application, SystemInfo and GUIUtility: product data, the persistent data folder, Quit, the log event, the clipboard.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string productName => "AlmaSim";
        public static string version => "1.0.0";

        /// <summary>~/.config/AlmaSim on Linux ($XDG_CONFIG_HOME/AlmaSim), %APPDATA%\AlmaSim on Windows; created on demand.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>Asks the host to quit (EngineHost.QuitRequested); the host then calls EngineHost.Quit().</summary>
        public static void Quit() => EngineHost.QuitRequested = true;

        public static void Quit(int exitCode) => Quit();

        internal static void RaiseQuitting() => quitting?.Invoke();

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard, kept in memory.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
