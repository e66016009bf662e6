// Stand-in for Unity's Debug (logging to standard output; warnings and errors are marked).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// False: the program runs as a release player.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message)
        {
            Write("", message);
        }

        public static void Log(object message, Object context)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Error: ", exception);
        }

        /// <summary>
        /// Logs an error when the condition is false; nothing is thrown.
        /// </summary>
        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write("Error: ", "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write("Error: ", message);
            }
        }

        public static void Assert(bool condition, object message, Object context)
        {
            if (!condition)
            {
                Write("Error: ", message);
            }
        }

        /// <summary>
        /// Draws nothing: lines are only shown in the editor's scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
        {
        }

        private static void Write(string prefix, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine(prefix + text);
        }
    }
}
