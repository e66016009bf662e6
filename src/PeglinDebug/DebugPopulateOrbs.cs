/*
 * On Awake, asks the assigned DeckManager to set up its class orb pools for the configured player
 * class.
 */
using Peglin.ClassSystem;
using UnityEngine;

namespace PeglinDebug
{
    public class DebugPopulateOrbs : MonoBehaviour
    {
        public DeckManager deckManager;
        public Class playerClass;
        public ClassLoadoutData data;

        void Awake()
        {
            deckManager.SetupClassOrbPools(playerClass);
        }
    }
}
