/*
 * Exposes a leftController flag, true by default, for configuration.
 */
using UnityEngine;

namespace Battle.Enemies.Polish
{
    public class ChangeEnemyColourByController : MonoBehaviour
    {
        public bool leftController = true;

        private void Start()
        {
        }
    }
}
