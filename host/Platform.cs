// The platform that the start plays: the environment variable PROGRAM_PLATFORM names one of the engine's platforms
// (RuntimePlatform, e.g. Android for a phone, which needs the full-game unlock); without it the start is the
// desktop player. It is read once, when the start sets the engine up.
using System;
using UnityEngine;

namespace Host
{
    public static class Platform
    {
        public const string Variable = "PROGRAM_PLATFORM";

        public static void Read()
        {
            string name = Environment.GetEnvironmentVariable(Variable);
            if (!string.IsNullOrEmpty(name))
            {
                Application.platform = Enum.Parse<RuntimePlatform>(name);
            }
        }
    }
}
