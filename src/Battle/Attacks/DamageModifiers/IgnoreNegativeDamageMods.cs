using UnityEngine;

namespace Battle.Attacks.DamageModifiers
{
    /// <summary>
    /// Empty component with no fields or logic of its own.
    /// </summary>
    public class IgnoreNegativeDamageMods : MonoBehaviour
    {
    
    }
}
