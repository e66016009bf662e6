/*
 * Abstract base component that carries only a public isDummy flag for its subclasses.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;

namespace Battle.PegBehaviour
{
    public abstract class NonDummyPegboardBehaviour : MonoBehaviour
    {
        public bool isDummy;

        protected NonDummyPegboardBehaviour()
        {
        }
    }
}
