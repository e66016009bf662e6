using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    /// <summary>
    /// Default flat damage modifier that contributes 0; AddFlatDamageForHeldCoins overrides the
    /// value.
    /// </summary>
    public class AttackFlatDamageModifier : MonoBehaviour
    {
        public virtual float GetFlatDamageMod(DeckManager deckManager, Relics.RelicManager relicManager, int critCount = 0)
        {
            return 0;
        }
    }
}
