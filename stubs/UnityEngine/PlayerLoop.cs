// Stand-in for the engine's player loop: Step() runs one frame (Start for new scripts, FixedUpdate, the physics
// step of the bodies with no collider, Update, coroutines, timers and tweens, LateUpdate, end-of-frame coroutines,
// then pending destroys).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> ScriptableObjects = new List<ScriptableObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(float time, Action action)> Timers = new List<(float, Action)>();
        private static readonly List<Object> PendingDestroys = new List<Object>();

        /// <summary>The unscaled length of one frame, in seconds.</summary>
        public static float FrameTime { get; set; } = 1f / 60f;

        internal static float LevelLoadTime { get; set; }

        /// <summary>Called once a frame after the coroutines, as tween engines are.</summary>
        public static event Action Ticked;

        /// <summary>Called by Reset, so that each part of the stand-in drops its own state.</summary>
        public static event Action Resetting;

        internal static void Schedule(float time, Action action)
        {
            Timers.Add((time, action));
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!PendingDestroys.Contains(obj))
            {
                PendingDestroys.Add(obj);
            }
        }

        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.unscaledTime += FrameTime;
            Time.realtimeSinceStartup += FrameTime;
            Time.time += Time.deltaTime;

            foreach (MonoBehaviour mb in Behaviours.ToList())
            {
                if (!mb._started && mb.isActiveAndEnabled)
                {
                    mb._started = true;
                    Messages.Send(mb, "Start");
                }
            }
            SendToAll("FixedUpdate");
            Rigidbody2D.MoveFreeBodies(Time.fixedDeltaTime);
            SendToAll("Update");
            foreach (Coroutine c in Coroutines.ToList())
            {
                c.Step(false);
            }
            foreach ((float time, Action action) timer in Timers.Where(t => t.time <= Time.time).ToList())
            {
                Timers.Remove(timer);
                timer.action();
            }
            Ticked?.Invoke();
            SendToAll("LateUpdate");
            foreach (Coroutine c in Coroutines.ToList())
            {
                c.Step(true);
            }
            while (PendingDestroys.Count > 0)
            {
                Object obj = PendingDestroys[0];
                PendingDestroys.RemoveAt(0);
                if (obj)
                {
                    obj.DestroyNow();
                }
            }
            Behaviours.RemoveAll(b => b._destroyed);
        }

        private static void SendToAll(string message)
        {
            foreach (MonoBehaviour mb in Behaviours.ToList())
            {
                if (mb._started && mb.isActiveAndEnabled)
                {
                    Messages.Send(mb, message);
                }
            }
        }

        /// <summary>Destroys every object and clears the loop's state, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObjects.ToList())
            {
                if (go && go.transform.parent == null)
                {
                    go.DestroyNow();
                }
            }
            GameObjects.Clear();
            Behaviours.Clear();
            ScriptableObjects.Clear();
            Coroutines.Clear();
            Timers.Clear();
            PendingDestroys.Clear();
            Time.timeScale = 1f;
            Time.frameCount = 0;
            Time.time = 0f;
            Time.unscaledTime = 0f;
            Time.realtimeSinceStartup = 0f;
            LevelLoadTime = 0f;
            Resetting?.Invoke();
        }
    }
}
