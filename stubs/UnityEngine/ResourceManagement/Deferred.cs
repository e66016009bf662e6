// Stand-in for the engine's deferred callbacks (the resource manager's and the scene manager's per-frame update):
// work queued now runs in the next player-loop frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.ResourceManagement
{
    internal static class Deferred
    {
        private static readonly List<(int frame, Action action)> Pending = new List<(int, Action)>();

        static Deferred()
        {
            PlayerLoop.Ticked += RunDue;
            PlayerLoop.Resetting += Pending.Clear;
        }

        /// <summary>Runs the action in the next frame's Ticked phase; an exception is logged, as the engine does.</summary>
        internal static void NextFrame(Action action)
        {
            Pending.Add((Time.frameCount, action));
        }

        private static void RunDue()
        {
            List<(int frame, Action action)> due = Pending.Where(p => p.frame < Time.frameCount).ToList();
            Pending.RemoveAll(p => p.frame < Time.frameCount);
            foreach ((int frame, Action action) item in due)
            {
                try
                {
                    item.action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
