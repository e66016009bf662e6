/*
 * Places a peg block for each shop item that is still unsold, spaced evenly across the pegboard
 * width around x zero. Each block sits at the remove-orb row's height plus a per-kind offset, and
 * the row itself is hidden once an orb has been removed.
 */
using Peglin.OdinSerializer.Utilities;
using UnityEngine;
using ToolBox.Serialization;
using Battle.PegBehaviour;

namespace Scenarios.Shop
{
    public class SpawnBlocksToMatchShopItems : MonoBehaviour
    {
        [Header("Prefabs")]
        public PegBlock orbPegBlockPrefab;
        public PegBlock relicPegBlockPrefab;
        [Header("References")]
        public GameObject removeOrbRow;
        [Header("Variables")]
        public float pegboardWidth = 16;
        public float orbBlockYOffset;
        public float relicBlockYOffset = -2;
        private float removeOrbYPos;

        private void Start()
        {
            // Spawn heights are measured from this y, so Start must run before any SpawnBlocks
            // call.
            removeOrbYPos = removeOrbRow.transform.position.y;
        }

        public void SpawnOrbBlocks(IPurchasableItem[] orbs)
        {
            SpawnBlocks(orbs, orbPegBlockPrefab, orbBlockYOffset);
        }
        
        public void SpawnRelicBlocks(IPurchasableItem[] relics)
        {
            SpawnBlocks(relics, relicPegBlockPrefab, relicBlockYOffset);
        }

        private void SpawnBlocks(IPurchasableItem[] items, PegBlock prefab, float yOffset)
        {
            int itemCount = items.Length;
            float pegWidth = prefab.width;

            float distanceBetweenBlocks;
            float firstBlockXPos;
            // With an even count there is a gap at each edge: width 16, block width 2 and 4 items
            // give a step of 18/5 = 3.6 and x = -5.4, -1.8, 1.8, 5.4. With an odd count the outer
            // blocks reach the edges: 5 items give a step of 3.5 and x from -7 to 7.
            if (itemCount % 2 == 0)
            {
                distanceBetweenBlocks = (pegboardWidth + pegWidth)/ (itemCount + 1);
                firstBlockXPos = (pegboardWidth + pegWidth)* -0.5f + distanceBetweenBlocks;
            }
            else
            {
                distanceBetweenBlocks = (pegboardWidth - pegWidth)/ (itemCount - 1);
                firstBlockXPos = (pegboardWidth - pegWidth) * -0.5f;
            }

            foreach (var item in items)
            {
                if (item != null)
                {
                    //place at the peg boundary
                    var block = Instantiate(prefab, transform);
                    block.transform.position = new Vector3( firstBlockXPos, removeOrbYPos + yOffset);
                }
                // The position advances for sold (null) slots too, so the remaining blocks keep
                // their original columns.
                firstBlockXPos += distanceBetweenBlocks;
            }
        }

        public void ToggleRemoveOrbRow(bool orbRemoved)
        {
            removeOrbRow.SetActive(!orbRemoved);
        }
    }
}
