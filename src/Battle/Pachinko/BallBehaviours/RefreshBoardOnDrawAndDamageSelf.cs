/*
 * When the ball is armed, resets the battle board and charges the player self-damage based on the
 * peg count the reset reports. Outside a battle, when no BattleController exists, OnEnable
 * requests the main-menu board reset and disables the component.
 */
using PeglinUI.MainMenu;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    [RequireComponent(typeof(PachinkoBall))]
    public class RefreshBoardOnDrawAndDamageSelf : MonoBehaviour
    {
        public int minusTotal = 0;
        public float damageReductionPercent = 0f;

        private BattleController _battleController;
        private PegManager _pegManager;
        private PachinkoBall _pBall;
        private PlayerHealthController _healthController;
        private PredictionManager _predictionManager;

        private void OnEnable()
        {
            if (_battleController == null)
            {
                _battleController = FindObjectOfType<BattleController>();
            }

            if (_battleController == null)
            {
                MainMenuRandomOrbDrop.RequestBoardReset?.Invoke();
                enabled = false;
                return;
            }

            _pegManager = _battleController.pegManager;
            _healthController = _battleController.PlayerHealthController;
            _pBall = GetComponent<PachinkoBall>();
            _pBall.OnPachinkoBallArmed += RefreshBoard;
        }

        private void OnDisable()
        {
            if (_pBall != null)
                _pBall.OnPachinkoBallArmed -= RefreshBoard;
            if (_pegManager != null)
                _pegManager.OnPegsRefreshed -= DamageSelf;
        }

        private void RefreshBoard()
        {
            var persistentOrb = GetComponent<PersistentOrb>();
            // Returns unless remainingPersistence is at least modifiedPersistLevel - 1. With a
            // level of 3, it proceeds at 3 or 2 remaining and stops at 1. A PersistentOrb is
            // required on this object.
            if (persistentOrb.remainingPersistence < persistentOrb.modifiedPersistLevel - 1)
                return;


            // DamageSelf is attached only around ResetField, so refreshes from other sources cost
            // no health here.
            _pegManager.OnPegsRefreshed += DamageSelf;

            if (_battleController != null)
            {
                _battleController.ResetField();
            }

            _pegManager.OnPegsRefreshed -= DamageSelf;
        }

        private void DamageSelf(int numpegs)
        {
            // Example: 20 pegs, a 25% reduction and a minusTotal of 5 give 20 × 0.75 - 5 = 10
            // damage.
            _healthController.DealSelfDamage(
                (numpegs * (1f - damageReductionPercent)) - minusTotal, true,
                PlayerHealthController.DamageSource.ORB_SELF);
        }
    }
}
