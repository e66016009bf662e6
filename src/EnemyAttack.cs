/*
 * Asset holding an enemy attack's range and its animation trigger names.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Battle/Enemy Attack")]
public class EnemyAttack : ScriptableObject
{
    public int AttackRange = 2;
    public string MeleeAttackTrigger = "sword_slash";
    public string RangedAttackAnimation = "pea_shot";
}
