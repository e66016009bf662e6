/*
 * Keeps an attack modifier for a later attack; the subclass refreshes its damage fields from a
 * sibling Attack component.
 */
using Battle.Attacks;
using Battle.Attacks.AttackModifications;
using UnityEngine;

public class NextAttackModifier : MonoBehaviour
{
    public AttackModifier attackModifier;

    private void Awake()
    {
        if (attackModifier == null)
        {
            // The modifier is created here if none is assigned, so subclasses can read it without
            // checking for null.
            attackModifier = new AttackModifier();
        }
    }

    public virtual void UpdateAttackModifier() { }
}

public class StatsBuffAttackModifier : NextAttackModifier
{
    public override void UpdateAttackModifier()
    {
        AttackModifier modifier = attackModifier;

        Attack attack = GetComponent<Attack>();

        // Without an Attack component the modifier is left unchanged.
        if (attack != null)
        {
            modifier.baseDamageModification = attack.GetModifiedDamagePerPeg();
            modifier.critDamageModification = attack.GetModifiedDamagePerPeg(1);
        }

        attackModifier = modifier;
    }
}
