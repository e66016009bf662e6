/*
 * Holds one public buff amount for this enemy, defaulting to -1.
 */
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class BuffAlliesOnDeath : MonoBehaviour
    {
        public int buffAmount = -1;
    }
}
