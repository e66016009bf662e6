// Stand-in for Unity's coroutines and yield instructions: a coroutine is stepped by the player loop and
// honours null, WaitForSeconds(Realtime), WaitForEndOfFrame, nested IEnumerators, other coroutines and
// asynchronous operations.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _until = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f)
                {
                    _until = Time.realtimeSinceStartup + waitTime;
                }
                if (Time.realtimeSinceStartup < _until)
                {
                    return true;
                }
                _until = -1f;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }

        /// <summary>
        /// Only 0 or 1 here, unlike Unity, where progress also takes values in between while the
        /// operation is still running.
        /// </summary>
        public virtual float progress => isDone ? 1f : 0f;

        public bool allowSceneActivation { get; set; } = true;

        /// <summary>
        /// A handler added after Complete has run is never called here; in Unity, adding a handler
        /// to an operation that is already done calls it at once.
        /// </summary>
        public event System.Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingOn;
        private float _resumeAt;
        private int _lastStepFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }

        internal bool Done { get; private set; }

        internal bool WaitsForEndOfFrame => _waitingOn is WaitForEndOfFrame;

        internal bool Runs(IEnumerator routine)
        {
            return _stack.Contains(routine);
        }

        internal void Stop()
        {
            Done = true;
            PlayerLoop.Coroutines.Remove(this);
        }

        /// <summary>Steps the coroutine if what it waits for is over; endOfFrame is true in the frame's last phase.</summary>
        internal void Step(bool endOfFrame)
        {
            if (Done || (_lastStepFrame == Time.frameCount && !endOfFrame))
            {
                return;
            }
            if (!Owner || !Owner.gameObject.activeInHierarchy)
            {
                Stop();
                return;
            }
            if (WaitsForEndOfFrame != endOfFrame || IsWaiting())
            {
                return;
            }
            Resume();
        }

        private bool IsWaiting()
        {
            switch (_waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time < _resumeAt;
                case Coroutine other:
                    return !other.Done;
                case AsyncOperation operation:
                    return !operation.isDone;
                default:
                    return false;
            }
        }

        internal void Resume()
        {
            _lastStepFrame = Time.frameCount;
            _waitingOn = null;
            while (_stack.Count > 0 && !Done)
            {
                IEnumerator top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction custom && !custom.keepWaiting))
                {
                    _stack.Push(nested);
                    if (nested is CustomYieldInstruction)
                    {
                        return;
                    }
                    continue;
                }
                _waitingOn = current;
                if (current is WaitForSeconds wait)
                {
                    _resumeAt = Time.time + wait.Seconds;
                }
                if (!(current is Coroutine || current is AsyncOperation) || IsWaiting())
                {
                    return;
                }
            }
            if (_stack.Count == 0)
            {
                Stop();
            }
        }
    }
}
