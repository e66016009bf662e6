/*
 * Computes an attack's flat damage bonus from the shield, buff and debuff counts that the peg
 * manager reports for the board. Each count has its own multiplier, and the debuff term is
 * subtracted. The peg manager is looked up once in Start, so the modifier returns 0 when no
 * BattleController existed at that point.
 */
using Battle;
using Battle.Attacks.DamageModifiers;
using I2.Loc;
using UnityEngine;

public class AddFlatDamageForShieldCount : AttackFlatDamageModifier
{
    public float shieldDamageMultiplier = 1;
    public float shieldPegBuffsDamageMultiplier = 1;
    public float shieldPegDebuffsDamageMultiplier = 2;

    private PegManager _pegManager;
    
    private void OnValidate()
    {
        LocalizationParamsManager locParams = GetComponent<LocalizationParamsManager>();
        if (locParams != null)
        {
            // Only the plain shield multiplier is pushed into the localized description.
            // OnValidate reruns this whenever the value is edited in the inspector.
            locParams.SetParameterValue("SHIELD_DAMAGE_MULTIPLIER", shieldDamageMultiplier.ToString(), true);
        }
        else
        {
            Debug.Log(gameObject.name + " does not have loc param manager   ");
        }
    }

    private void Start()
    {
        if (FindObjectOfType<BattleController>() != null)
        {
            _pegManager = FindObjectOfType<BattleController>().pegManager;
        }
    }

    public override float GetFlatDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, int critCount = 0)
    {
        if (_pegManager != null)
        {
            (int shieldCount, int buffCount, int debuffCount) counts = _pegManager.CountShieldPegsOnBoard();

            int shieldCount = counts.shieldCount;
            int buffCount = counts.buffCount;
            int debuffCount = counts.debuffCount;

            // With the defaults 1, 1 and 2, a board reporting 3 shields, 1 buff and 2 debuffs
            // gives 3 + 1 - 4 = 0. The result can go negative: 1 debuff alone gives -2.
            return shieldCount * shieldDamageMultiplier +
                buffCount * shieldPegBuffsDamageMultiplier +
                -(debuffCount) * shieldPegDebuffsDamageMultiplier;
        }

        // No peg manager means no bonus.
        return 0;
    }
}
