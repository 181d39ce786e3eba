// Stand-in for Unity's engine statics (UnityEngine.Time, Screen, Application, GUIUtility): plain
// values that the frame driver (Hote.Unity.cs) moves forward.
namespace UnityEngine
{
    public static class Time
    {
        public static float unscaledDeltaTime { get; internal set; }
        public static double realtimeSinceStartupAsDouble { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    public static class Application
    {
        /// <summary>« VRising » pour le client, « VRisingServer » pour le serveur dédié ; réglable
        /// par le banc (stand-in only).</summary>
        public static string productName { get; set; } = "VRising";
        public static bool isFocused { get; set; } = true;
    }

    public static class GUIUtility
    {
        /// <summary>Le presse-papier du système.</summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
