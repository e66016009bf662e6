/*
 * Decides which pegs an orb slimes as it hits them. Only pegs whose slime type ranks below this
 * slimer's in the enum order are counted. Every slimeEveryXPegs-th such peg is slimed, and
 * optionally the first one as well; lightning slime also hands the peg a line renderer object.
 * OnValidate passes the interval to the localisation parameters.
 */
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko
{
    public class PachinkoPegSlimer : MonoBehaviour
    {
        public int slimeEveryXPegs = 5;
        public bool slimeFirstPegHit;
        public Peg.SlimeType slimeType;

        [SerializeField] 
        private GameObject lightningSlimeLineRendererObject;

        private int _currentHits;
        private bool _hasHitPeg;
        
        private void OnValidate()
        {
            LocalizationParamsManager paramsMan = GetComponent<LocalizationParamsManager>();
            if (paramsMan != null)
            {
                paramsMan.SetParameterValue("SLIME_X_PEGS_HIT", slimeEveryXPegs.ToString(), true);
            }
        }

        public bool ShouldSlimeCurrentPeg(Peg currentPeg)
        {
            //Compare the hit peg's slime type with our slimer's type. If it's more valuable then we add +1 to our count.
            if (slimeType > currentPeg.slimeType)
            {
                _currentHits++;
                
                // Example with 5: qualifying hits 1 to 4 return false unless first-peg sliming
                // applies, and the 5th returns true and restarts the count.
                if (_currentHits >= slimeEveryXPegs)
                {
                    _currentHits = 0;
                    if (slimeType == Peg.SlimeType.LightningSlime)
                    {
                        currentPeg.SetLightningSlimeLineRenderer(lightningSlimeLineRendererObject);
                    }
                    //When it's time to slime, reset the count and return true.
                    return true;
                }
                
                // Only reached when the count did not trigger. The first hit is counted too, so
                // with an interval of 5 the first peg is slimed and then the 5th.
                if (slimeFirstPegHit && !_hasHitPeg)
                {
                    _hasHitPeg = true;
                    if (slimeType == Peg.SlimeType.LightningSlime)
                    {
                        currentPeg.SetLightningSlimeLineRenderer(lightningSlimeLineRendererObject);
                    }
                    return true;
                }
            }

            return false;
        }
    }
}
