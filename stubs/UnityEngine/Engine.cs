// A stand-in for the Unity engine, not Unity's code: the application, time, console and device facts that the
// SDK and the example read, taken from this machine.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static bool quitRequested;

        /// <summary>Unity's own is read-only; here the host may point it at another folder.</summary>
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d");

        public static bool runInBackground { get; set; }

        public static int loadedLevel { get; private set; }

        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                while (!culture.Parent.Equals(CultureInfo.InvariantCulture) && !culture.Equals(CultureInfo.InvariantCulture))
                    culture = culture.Parent;
                SystemLanguage language;
                return Enum.TryParse(culture.EnglishName, out language) ? language : SystemLanguage.Unknown;
            }
        }

        /// <summary>Ends the scene at once: every object not kept by DontDestroyOnLoad is destroyed, then the
        /// level's number is taken. The host builds the new scene.</summary>
        public static void LoadLevel(int index)
        {
            foreach (var gameObject in GameObject.Live())
                if (!gameObject.keptOnLoad) gameObject.Destroy();
            loadedLevel = index;
        }

        /// <summary>The player loop stops at the end of the frame.</summary>
        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName; }
        }

        public static string deviceModel
        {
            get { return Environment.MachineName; }
        }

        /// <summary>The stand-in runs on a desktop machine.</summary>
        public static DeviceType deviceType
        {
            get { return DeviceType.Desktop; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop,
    }

    public enum SystemLanguage
    {
        Chinese,
        English,
        French,
        German,
        Italian,
        Japanese,
        Korean,
        Portuguese,
        Russian,
        Spanish,
        Unknown,
    }
}
