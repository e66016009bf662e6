/*
 * Writes act-specific stats onto the sibling Enemy: starting health, first-cruciball health and
 * attack damage. Each act has its own three inspector values, and the current act comes from the
 * map controller.
 */
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class ScaleHealthAndDamageByAct : MonoBehaviour
    {
        public int act1Health = 300;
        public int act1CruciballHealth = 400;
        public int act1Damage = 3;

        [Space(10)]
        public int act2Health = 900;
        public int act2CruciballHealth = 1100;
        public int act2Damage = 4;

        [Space(10)]
        public int act3Health = 1200;
        public int act3CruciballHealth = 1500;
        public int act3Damage = 5;

        /// <summary>
        /// Runs in Awake, so the values are already written when Start methods run.
        /// </summary>
        private void Awake()
        {
            Enemy enemy = GetComponent<Enemy>();
            var act = Map.MapController.instance.Act;
            // Acts other than 1 to 3 match no case and leave the Enemy's own values unchanged.
            switch (act)
            {
                case 1:
                    enemy.StartingHealth = act1Health;
                    enemy.StartingHealthFirstCruciball = act1CruciballHealth;
                    // Melee and ranged damage get the same value.
                    enemy.DamagePerMeleeAttack = act1Damage;
                    enemy.DamagePerRangedAttack = act1Damage;
                    break;
                case 2:
                    enemy.StartingHealth = act2Health;
                    enemy.StartingHealthFirstCruciball = act2CruciballHealth;
                    enemy.DamagePerMeleeAttack = act2Damage;
                    enemy.DamagePerRangedAttack = act2Damage;
                    break;
                case 3:
                    enemy.StartingHealth = act3Health;
                    enemy.StartingHealthFirstCruciball = act3CruciballHealth;
                    enemy.DamagePerMeleeAttack = act3Damage;
                    enemy.DamagePerRangedAttack = act3Damage;
                    break;
            }
        }

        private void Update()
        {
            
        }
    }
}
