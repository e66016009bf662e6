/*
 * Limits how often a ball may teleport: each CanTeleport call that returns true uses up one of
 * teleportLimit uses.
 */
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class TeleportToTop : MonoBehaviour
    {
        public int teleportLimit = 1;
        private int _teleportCount;

        public bool CanTeleport()
        {
            if(_teleportCount < teleportLimit)
            {
                _teleportCount += 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes teleportLimit into the PORTAL_COUNT parameter of the localized text.
        /// </summary>
        private void SetLocParams()
        {
            var manager = GetComponent<LocalizationParamsManager>();
            manager.SetParameterValue("PORTAL_COUNT", teleportLimit.ToString(), true);
        }
    }
}
