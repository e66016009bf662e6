// Stand-in for Unity's Application (platform facts, paths, quitting) and the RuntimePlatform enum.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer,
        LinuxPlayer,
        Android,
        IPhonePlayer,
        WebGLPlayer,
        PS4,
        XboxOne,
        Switch
    }

    public static class Application
    {
        static Application()
        {
            PlayerLoop.Resetting += () => quitRequested = false;
        }

        /// <summary>
        /// The environment variable naming the folder that persistentDataPath returns.
        /// </summary>
        public const string DataPathVariable = "PROGRAM_DATA_PATH";

        /// <summary>
        /// Set once Quit has been called; the start ends its loop when it sees this.
        /// </summary>
        public static bool quitRequested;

        /// <summary>
        /// Raised by Quit, before the program ends.
        /// </summary>
        public static event Action quitting;

        /// <summary>
        /// The host is a desktop player, unless the start was given another (its PROGRAM_PLATFORM). A test may set
        /// another platform, to run the code of that platform, and sets the desktop back when it ends.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;

        public static bool isConsolePlatform => false;

        public static bool isFocused => true;

        public static string version => "1.0";

        /// <summary>
        /// -1 means the platform's default frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        /// <summary>
        /// The game's data folder beside the program (the Player's "_Data" folder).
        /// </summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Program_Data");

        /// <summary>
        /// The folder for saved data: $PROGRAM_DATA_PATH when set, else the user's local
        /// application data folder + "/Program". It is created when missing.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(DataPathVariable);
                if (string.IsNullOrEmpty(path))
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Program";
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static bool IsPlaying(Object obj)
        {
            return true;
        }

        /// <summary>
        /// Asks the program to end: sets quitRequested, raises quitting and sends OnApplicationQuit to the active
        /// scripts (once).
        /// </summary>
        public static void Quit()
        {
            if (quitRequested)
            {
                return;
            }
            quitRequested = true;
            quitting?.Invoke();
            foreach (MonoBehaviour script in PlayerLoop.Behaviours.ToArray())
            {
                if (script.isActiveAndEnabled)
                {
                    Messages.Send(script, "OnApplicationQuit");
                }
            }
        }

        /// <summary>
        /// Opens nothing; logs the address instead.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }
}
