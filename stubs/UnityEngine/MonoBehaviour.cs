// Stand-in for Unity's MonoBehaviour: a script component, started and updated by the player loop, that runs
// coroutines.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException(nameof(routine));
            }
            if (!gameObject || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            PlayerLoop.Coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in PlayerLoop.Coroutines.Where(c => c.Owner == this).ToList())
            {
                c.Stop();
            }
        }

        internal override void BecomeInactive()
        {
            base.BecomeInactive();
            StopAllCoroutines();
        }

        internal override void DestroyComponent()
        {
            StopAllCoroutines();
            base.DestroyComponent();
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
