/*
 * Holds a heal multiplier, 3 by default; the component has no behaviour of its own.
 */
namespace Battle.EnemyBehaviours
{
    public class HealOnHit : UnityEngine.MonoBehaviour
    {
        public float healMult = 3f;
    }
}
