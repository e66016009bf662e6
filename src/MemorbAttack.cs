/*
 * A targeted attack whose damage grows with the pegs hit this battle. It adds floor(pegs ×
 * pegsThisBattleDamageMod × dmgMult) to the base damage. The unmultiplied bonus is written into
 * the attack's localized description during battle and cleared afterwards.
 */
using Battle.Attacks;
using UnityEngine;
using I2.Loc;

public class MemorbAttack : TargetedAttack
{
    [Header("Memorb Specific")]
    public float pegsThisBattleDamageMod = .25f;

    private LocalizationParamsManager _paramsManager;

    /// <summary>
    /// Fetched lazily, because the parameter methods can run before any Awake-time lookup.
    /// </summary>
    private LocalizationParamsManager paramsManager
    {
        get
        {
            if (_paramsManager == null)
            {
                _paramsManager = GetComponent<LocalizationParamsManager>();
            }
            return _paramsManager;
        }
    }

    public override void UpdateBattleParameters()
    {
        base.UpdateBattleParameters();
        
        string damageText = "";

        // With 10 pegs and a mod of 0.25, 2.5 floors to 2, shown as "(+2)". Values below 1 leave
        // the text empty.
        int pegCount = Mathf.FloorToInt(AttackManager.NumPegsHitThisBattle * pegsThisBattleDamageMod);

        if (pegCount >= 1)
        {
            damageText = "(<style=dmg_bonus>+" + pegCount.ToString() + "</style>)";
        }

        paramsManager.SetParameterValue(LocParamKeys.MEMORB_DAMAGE_TOTAL, damageText, true);
    }

    public override void ClearBattleParameters()
    {
        base.ClearBattleParameters();
        paramsManager.SetParameterValue(LocParamKeys.MEMORB_DAMAGE_TOTAL, "", true);
    }

    public override float GetDamage(AttackManager attackManager, float[] dmgValues, float dmgMult, int bonus, int critCount = 0, bool displayNegative = false)
    {
        // The description omits dmgMult. With 10 pegs, a mod of 0.25 and a dmgMult of 2, floor(5)
        // = 5 is added here while the text shows +2.
        return Mathf.Floor(AttackManager.NumPegsHitThisBattle * pegsThisBattleDamageMod * dmgMult) + base.GetDamage(attackManager, dmgValues, dmgMult, bonus, critCount, displayNegative);
    }
}
