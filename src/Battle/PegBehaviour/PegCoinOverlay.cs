/*
 * Keeps the stack of coins on a peg and turns collected coins into rewards one at a time. The
 * count drives an animator integer and the sprite, which shows only with coins and when not
 * guarding a special peg. It also drives a number shown from two coins up. CollectCoins lowers the
 * count at once, then a coroutine grants each coin 0.35 s apart and raises the static
 * OnCoinCollected event that CoinCollectAnimationSpawner answers. The overlay hides when no coins
 * remain, and OnDisable settles whatever a stopped coroutine left behind.
 */
using System.Collections;
using System.Globalization;
using Battle.Pachinko.Obstacles;
using DG.Tweening;
using UnityEngine;

using TMPro;
using Relics;

namespace Battle.PegBehaviour
{
    public class PegCoinOverlay : DisableFromPrediction
    {
        public delegate void CoinOverlayEvent(Vector3 position);
        /// <summary>
        /// Starts with an empty handler, so raising the event works with no listeners.
        /// </summary>
        public static CoinOverlayEvent OnCoinCollected = (_) => { };

        private const float _multiCoinCollectionDelay = 0.35f;

        private Animator _anim;
        private Peg _peg;
        private SpriteRenderer _rend;
        private TMP_Text _text;

        private int _numCoins;
        private bool _onSpecialPeg;

        public static int ongoingCoinCollections = 0;

        // Coins not yet granted, and collection coroutines still counted, for this overlay.
        private int _pendingCoins;
        private int _ongoingHere;

        private static readonly WaitForSeconds coinCollectionWait = new WaitForSeconds(_multiCoinCollectionDelay);

        private static readonly int NumCoinsParam = Animator.StringToHash("num_coins");

        public int NumCoins => _numCoins;

        private void OnEnable()
        {
            CheckComponents();

            _anim.SetInteger(NumCoinsParam, _numCoins);
            _rend.enabled = _numCoins > 0 && !_onSpecialPeg;

            UpdateText();
        }

        private void OnDisable()
        {
            // Coroutines stop when the overlay is deactivated, so settle what they left unfinished.
            ongoingCoinCollections = Mathf.Max(0, ongoingCoinCollections - _ongoingHere);
            _ongoingHere = 0;

            // For example, if the overlay is disabled after the first of three coins, this removes
            // one running collection and grants the two pending coins now.
            while (_pendingCoins > 0)
            {
                _pendingCoins--;
                TriggerCoinCollected();
            }
        }

        private void CheckComponents()
        {
            _anim = GetComponent<Animator>();
            // Requires a Peg on this object or a parent, inactive ones included; the first one
            // found is used.
            _peg = GetComponentsInParent<Peg>(true)[0];
            _rend = GetComponent<SpriteRenderer>();
            _text = GetComponentInChildren<TMP_Text>(true);
        }

        public void AddCoins(int num = 1)
        {
            // Fetched again here because the overlay may still be inactive, with OnEnable not yet
            // run.
            CheckComponents();

            _numCoins += num;
            _rend.enabled = _numCoins > 0 && !_onSpecialPeg;

            _anim.SetInteger(NumCoinsParam, _numCoins);
            UpdateText();

            _peg.AddBuff(0);
        }

        private void UpdateText()
        {
            _text.text = _numCoins.ToString(CultureInfo.InvariantCulture);
            // A single coin shows only the sprite; the number appears from 2 coins up.
            _text.enabled = _numCoins > 1;
        }

        public void UpdateAlpha(float a)
        {
            if (_rend != null)
            {
                Color rgba = _rend.color;
                rgba.a = a;
                _rend.color = rgba;

                Color txt = _text.color;
                txt.a = a;
                _text.color = txt;
            }
        }

        public void CollectCoin()
        {
            CollectCoins(1);
        }

        public void CollectCoins(int num = -1)
        {
            if (_numCoins <= 0)
            {
                return;
            }

            if (num < 0)
            {
                num = _numCoins;
            }

            // A negative count means all coins. For example, with 3 coins a request for 5 collects
            // 3 and leaves 0, so the overlay hides once they are granted.
            num = Mathf.Min(num, _numCoins);
            _numCoins -= num;

            _anim.SetInteger(NumCoinsParam, _numCoins);
            UpdateText();

            // A coroutine cannot run on an inactive object, so in that case every coin is granted
            // at once.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(CoinCollectionAnimation(num, _numCoins));
            }
            else
            {
                Debug.LogWarning("Attempting to collect coins from disabled peg");

                for (var i = 0; i < num; i++)
                {
                    TriggerCoinCollected();
                }

                FinishCollectingCoins(_numCoins);
            }
        }

        private IEnumerator CoinCollectionAnimation(int numCoins, int remainingCoins)
        {
            // Counted before the first yield so OnDisable can undo them if the coroutine is
            // stopped.
            ongoingCoinCollections++;
            _ongoingHere++;
            _pendingCoins += numCoins;

            for (var i = 0; i < numCoins; i++)
            {
                // Decremented before granting so OnDisable never grants the same coin twice. A
                // wait follows every coin, the last one included, so 3 coins take 1.05 s before
                // the counters drop.
                _pendingCoins--;
                TriggerCoinCollected();
                yield return coinCollectionWait;
            }

            ongoingCoinCollections--;
            _ongoingHere--;

            FinishCollectingCoins(remainingCoins);
        }

        private void TriggerCoinCollected()
        {
            // Each coin gives 4 gold outside an active battle or during navigation when the relic
            // use succeeds, and 1 otherwise; the relic is only tried in those states.
            int goldMod = (!BattleController.BattleActive || BattleController.CurrentBattleState == BattleController.BattleState.NAVIGATION) && _peg.relicManager.AttemptUseRelic(RelicEffect.INCREASED_NAV_GOLD) ? 4 : 1;

            if (!_peg.relicManager.RelicEffectActive(RelicEffect.CONVERT_COIN_TO_DAMAGE))
            {
                Currency.CurrencyManager.Instance.AddGold(goldMod, false);
            }
            else
            {
                // With this relic active, the amount goes to the relic effect instead of to gold.
                _peg.relicManager.DoCoinsProvideHealingRelicsEffect(goldMod);
            }

            if (BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_SHOT_COMPLETION && _peg.relicManager.AttemptUseRelic(RelicEffect.GOLD_ADDS_TO_DAMAGE))
            {
                // While awaiting shot completion, a successful relic use requests an extra basic
                // peg half a unit above this peg and plays a regular peg sound.
                BattleController.OnAdditionalBasicPegRequested?.Invoke(_peg.GetCenterOfPeg() + Vector3.up * 0.5f);
                Peg.OnPegAudioRequest?.Invoke(Peg.PegType.REGULAR);
            }

            OnCoinCollected?.Invoke(_peg.GetCenterOfPeg());
        }

        private void FinishCollectingCoins(int remainingCoins)
        {
            if (remainingCoins == 0)
            {
                gameObject.SetActive(false);
                _peg.AddBuff(0);
            }
        }

        public void ToggleGuardingSpecialPeg(bool isSpecial)
        {
            _onSpecialPeg = isSpecial;

            // Since we deactivated our CoinEnabler, we need to explicitly set whether or not
            // we're enabled.
            _rend.enabled = _numCoins > 0 && !_onSpecialPeg;
            _text.alpha = _onSpecialPeg ? 0 : 1;
        }

        public void EndBattleFadeOut(float fadeTime = 0.65f)
        {
            _anim.SetInteger(NumCoinsParam, 0);
            _rend.DOFade(0f, fadeTime);
            _text.DOFade(0f, fadeTime);
        }
    }
}
