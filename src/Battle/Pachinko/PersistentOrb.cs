/*
 * Tracks how many more times an orb persists, and reads a relic manager to add one level when that
 * relic effect is active. ResetPersistenceLevel refills the counter and DecreasePersistenceLevel
 * spends it; shouldPersist holds while the counter stays above zero.
 */
using UnityEngine;

namespace Battle.Pachinko
{
    public class PersistentOrb : MonoBehaviour
    {
        [SerializeField] 
        private Relics.RelicManager _relicManager;
        
        public int basePersistLevel = 1;

        [NaughtyAttributes.ReadOnly] 
        public int remainingPersistence;

        private I2.Loc.LocalizationParamsManager _paramsMan;
        
        /// <summary>
        /// Example: base 1 with the relic active gives 2, so two decreases pass before
        /// shouldPersist turns false.
        /// </summary>
        public int modifiedPersistLevel => basePersistLevel + (_relicManager.RelicEffectActive(Relics.RelicEffect.ALL_ORBS_PERSIST) ? 1 : 0);

        public bool shouldPersist => remainingPersistence > 0;

        private void Awake()
        {
            _paramsMan = GetComponent<I2.Loc.LocalizationParamsManager>();
        }

        public void ResetPersistenceLevel()
        {
            remainingPersistence = modifiedPersistLevel;
            SetPersistParam(remainingPersistence);
        }

        public void DecreasePersistenceLevel()
        {
            remainingPersistence--;
        }

        private void SetPersistParam(int paramLevel)
        {
            if (_paramsMan != null)
            {
                _paramsMan.SetParameterValue("PERSIST_LEVEL", (basePersistLevel + 1).ToString(), true);
            }
        }
    }
}
