// The start: plays the engine's part. It sets up the engine stand-in, fills the asset catalogue, builds the
// first scene and runs the player loop on the user's input lines (see README.md).
using System;
using UnityEngine;

namespace Host
{
    public static class Start
    {
        public static int Main(string[] args)
        {
            Platform.Read();
            Boot();
            return new Commands(Console.Out).Run(Console.In);
        }

        /// <summary>Starts the program afresh: an empty world, the catalogue filled and the first scene built.</summary>
        public static void Boot()
        {
            PlayerLoop.Reset();
            Content.Fill();
            Scenes.BuildFirstScene();
        }
    }
}
