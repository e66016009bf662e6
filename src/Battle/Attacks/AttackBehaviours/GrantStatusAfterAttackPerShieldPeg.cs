/*
 * Grants the player each listed status effect at an intensity derived from the shield pegs on the
 * board. Start caches the peg manager from the first BattleController found, so it has to run
 * before an attack finishes. If no BattleController is found, every listed effect is applied at
 * intensity 0.
 */
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.Attacks.AttackBehaviours
{
    public class GrantStatusAfterAttackPerShieldPeg : MonoBehaviour, PostAttackOperation
    {
        public StatusEffectType[] effectTypes;
        public float shieldAmountMultiplier = 1;
        public float shieldPegBuffsPerExtraIntencity = 4;
        public float shieldPegDebuffsPerExtraIntencity = -2;

        private PegManager _pegManager;

        private void Start()
        {
            var battleController = FindObjectOfType<BattleController>();

            if (battleController != null)
            {
                _pegManager = battleController.pegManager;
            }
        }

        public void HandleAttackFinished(PlayerStatusEffectController statusController)
        {
            var totalShieldStacksGranted = 0;

            if (_pegManager != null)
            {
                var (shieldPegCount, buffedPegbuground, debuffedPegCount) = _pegManager.CountShieldPegsOnBoard();

                // With the defaults, 3 shield, 8 buffed and 3 debuffed pegs give 3 * 1 + floor(8 /
                // 4) + floor(-3 / 2) = 3 + 2 - 2 = 3, so debuffed pegs lower the total.
                totalShieldStacksGranted = Mathf.RoundToInt(
                    (shieldPegCount * shieldAmountMultiplier) +
                    Mathf.FloorToInt(buffedPegbuground / shieldPegBuffsPerExtraIntencity) +
                    Mathf.FloorToInt(-debuffedPegCount / -shieldPegDebuffsPerExtraIntencity)
                );
            }

            foreach (var type in effectTypes)
            {
                statusController.ApplyStatusEffect(new Battle.StatusEffects.StatusEffect(type, totalShieldStacksGranted));
            }
        }
    }
}
