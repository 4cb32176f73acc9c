// Stand-in for the Unity engine (GameObjects and components): only the members the game calls; not the engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    // One line per message on standard output; errors and exceptions are counted in EngineHost.ErrorCount.
    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) { EngineHost.ErrorCount++; Write("Error: ", message); }
        public static void LogException(Exception exception)
        {
            EngineHost.ErrorCount++;
            var at = exception?.StackTrace?.Split('\n')[0].Trim();
            Write("Error: ", $"{exception?.GetType().Name}: {exception?.Message}" + (string.IsNullOrEmpty(at) ? "" : $" ({at})"));
        }
        /// <summary>
        /// Draws nothing, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
        static void Write(string prefix, object message)
            => Console.Out.WriteLine(prefix + (message?.ToString() ?? "Null").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
    }

    public static class Application
    {
        /// <summary>
        /// Only sets a flag for the host to read, unlike Unity, which closes the running player.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    // Read from PlayerPrefs.txt (key=value lines) in the working folder.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static Dictionary<string, string> Values => values ??= Load();
        internal static void Reload() => values = Load();

        static Dictionary<string, string> Load()
        {
            var d = new Dictionary<string, string>();
            var path = Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.txt");
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) d[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            return d;
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static float GetFloat(string key, float defaultValue = 0f)
            => Values.TryGetValue(key, out var s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : defaultValue;
    }
}
