// A plain stand-in for the Unity engine's time, input, saved settings, log, yield instructions and
// attributes, with only the members that src/ calls. The host sets the input and the settings file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Game time: the sum of each frame's deltaTime. The time scale is never changed.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        internal static float unscaledTime;
    }

    /// <summary>
    /// What the device reports for the frame that Engine.Step runs next; the host sets it.
    /// </summary>
    public static class Input
    {
        public static bool anyKey { get; set; }
        public static int touchCount { get; set; }
        public static bool mouseButton0Held { get; set; }

        public static bool GetMouseButton(int button) => button == 0 && mouseButton0Held;
    }

    /// <summary>
    /// Keeps its ints in the file that the host names, so that they survive a restart of the program;
    /// with no file they live only as long as the process.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string s_FilePath;
        private static Dictionary<string, int> s_Ints;

        public static string FilePath
        {
            get => s_FilePath;
            set { s_FilePath = value; s_Ints = null; }
        }

        private static Dictionary<string, int> Ints => s_Ints ??= s_FilePath != null && File.Exists(s_FilePath)
            ? File.ReadLines(s_FilePath).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) => Ints.TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            Ints[key] = value;
            if (s_FilePath != null)
                File.WriteAllLines(s_FilePath, Ints.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine
    {
        internal Coroutine() { }
    }

    public sealed class WaitForFixedUpdate { }
    public sealed class WaitForEndOfFrame { }

    public sealed class SerializeFieldAttribute : Attribute { }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public enum RuntimeInitializeLoadType { BeforeSceneLoad }

    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public readonly RuntimeInitializeLoadType loadType;
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}
