/*
 * Makes coins on pegs this ball hits count as damage. Both normal and slime-only peg hits are
 * handled. Each coin, times coinDmgMod, requests one extra basic peg hit just above the peg, a
 * quarter second apart, with the regular peg sound. Dummy balls add nothing.
 */
using System.Collections;
using System.Globalization;
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours.Coins
{
    public class CoinsContributeToDamage : MonoBehaviour
    {
        public int coinDmgMod = 1;

        private PachinkoBall _pachinkoBall;

        /// <summary>
        /// Writes coinDmgMod into the COIN_DMG parameter of the localized text, so that the shown
        /// text matches the value.
        /// </summary>
        private void OnValidate()
        {
            var manager = GetComponent<LocalizationParamsManager>();
            if (manager != null)
            {
                manager.SetParameterValue("COIN_DMG", coinDmgMod.ToString(CultureInfo.InvariantCulture), true);
            }
            else
            {
                Debug.Log(gameObject.name + " does not have loc param manager.");
            }
        }

        private void Awake()
        {
            _pachinkoBall = GetComponent<PachinkoBall>();
        }

        private void OnEnable()
        {
            _pachinkoBall.OnPachinkoBallPegHit += PegHit;
            _pachinkoBall.OnPachinkoBallSlimeOnlyPegHit += PegHit;
        }

        private void OnDisable()
        {
            _pachinkoBall.OnPachinkoBallPegHit -= PegHit;
            _pachinkoBall.OnPachinkoBallSlimeOnlyPegHit -= PegHit;
        }

        private void PegHit(Peg peg)
        {
            if (_pachinkoBall.IsDummy) return;
            var coinCount = peg.NumCoins();
            // A peg that pops gives all its coins; otherwise at most one. With 3 coins that is 3
            // or 1, and 0 if the peg has none.
            var dmgCount = peg.ShouldPopPegOnHit() ? coinCount : Mathf.Min(1, coinCount);
            StartCoroutine(AddDamageFromCollectedCoins(dmgCount, peg.GetCenterOfPeg()));
        }

        private IEnumerator AddDamageFromCollectedCoins(int numCoins, Vector3 pegPos)
        {
            var waitForSecons = new WaitForSeconds(0.25f);
            // Example: 3 coins with coinDmgMod 2 gives 6 extra hits over 1.5 seconds.
            for (var i = 0; i < numCoins * coinDmgMod; i++)
            {
                yield return waitForSecons;
                // The request is made half a unit above the peg's centre.
                BattleController.OnAdditionalBasicPegRequested?.Invoke(pegPos + Vector3.up * 0.5f);
                Peg.OnPegAudioRequest?.Invoke(Peg.PegType.REGULAR);
            }
        }
    }
}
