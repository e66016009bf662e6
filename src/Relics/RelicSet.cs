/*
 * Asset wrapping a reorderable relic list, exposed through a getter, with an editor button that
 * empties the list.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Relics
{
    [CreateAssetMenu(fileName = "NewRelicSet", menuName = "Relics/RelicSet")]
    public class RelicSet : ScriptableObject
    {
        [ReorderableList]
        [SerializeField]
        private List<Relic> _relics;
        public List<Relic> relics { get { return _relics; } }

        private void OnValidate()
        {
            // Compares the total count with the distinct count: a list of A, B, A gives 3 against
            // 2, so a warning is logged, but the duplicate stays in the list.
            if (_relics.Count() != _relics.Distinct().Count())
            {
                Debug.LogWarning("Relic Set " + name + " contains duplicate items.");
            }
        }

        [Button]
        private void ClearList()
        {
            _relics.Clear();
        }
    }
}
