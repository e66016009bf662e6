// Stand-in for Unity Addressables' AsyncOperationHandle<TObject> and AsyncOperationStatus:
// an operation completes in the next player-loop frame (at once on WaitForCompletion), calls its Completed
// handlers, and can be yielded in a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    /// <summary>The shared state behind the handles: the work runs once, when the operation completes.</summary>
    internal sealed class AsyncOp
    {
        private readonly Action<AsyncOp> _work;
        private readonly int _startFrame;
        private readonly List<(Delegate key, Action call)> _completed = new List<(Delegate, Action)>();
        private bool _running;

        internal AsyncOp(Action<AsyncOp> work)
        {
            _work = work;
            _startFrame = Time.frameCount;
            Deferred.NextFrame(Complete);
        }

        internal object Result { get; private set; }

        internal AsyncOperationStatus Status { get; private set; }


        internal bool IsDone => Status != AsyncOperationStatus.None;

        internal void Succeed(object result)
        {
            Result = result;
            Status = AsyncOperationStatus.Succeeded;
        }

        /// <summary>Fails the operation and logs the error (if not logged already), as Addressables does instead of throwing.</summary>
        internal void Fail(string error)
        {
            if (error != null)
            {
                Debug.LogError(error);
            }
            Status = AsyncOperationStatus.Failed;
        }

        internal void Complete()
        {
            if (IsDone || _running)
            {
                return;
            }
            _running = true;
            try
            {
                _work(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Status = AsyncOperationStatus.Failed;
            }
            if (Status == AsyncOperationStatus.None)
            {
                Status = AsyncOperationStatus.Succeeded;
            }
            _running = false;
            List<(Delegate key, Action call)> calls = new List<(Delegate, Action)>(_completed);
            _completed.Clear();
            foreach ((Delegate key, Action call) c in calls)
            {
                Call(c.call);
            }
        }

        /// <summary>A coroutine that waits on the operation completes it once a frame has passed.</summary>
        internal bool KeepWaiting()
        {
            if (!IsDone && Time.frameCount > _startFrame)
            {
                Complete();
            }
            return !IsDone;
        }

        /// <summary>A handler added to a finished operation is called in the next frame, as Addressables does.</summary>
        internal void AddCompleted(Delegate key, Action call)
        {
            if (IsDone)
            {
                Deferred.NextFrame(call);
                return;
            }
            _completed.Add((key, call));
        }

        internal void RemoveCompleted(Delegate key)
        {
            int index = _completed.FindIndex(c => Equals(c.key, key));
            if (index >= 0)
            {
                _completed.RemoveAt(index);
            }
        }

        private static void Call(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal readonly AsyncOp Op;

        internal AsyncOperationHandle(AsyncOp op)
        {
            Op = op;
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                AsyncOperationHandle<TObject> self = this;
                Op?.AddCompleted(value, () => value(self));
            }
            remove
            {
                Op?.RemoveCompleted(value);
            }
        }

        public TObject Result => Op != null && Op.Result is TObject result ? result : default;

        public AsyncOperationStatus Status => Op?.Status ?? AsyncOperationStatus.None;

        public bool IsValid()
        {
            return Op != null;
        }

        /// <summary>Completes the operation at once and returns its result (default when it failed).</summary>
        public TObject WaitForCompletion()
        {
            Op?.Complete();
            return Result;
        }

        object IEnumerator.Current => Result;

        bool IEnumerator.MoveNext()
        {
            return Op != null && Op.KeepWaiting();
        }

        void IEnumerator.Reset()
        {
        }
    }
}
