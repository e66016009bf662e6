/*
 * Describes an item a shop can sell: its cost, unlocked flag, sprite appearance, tooltip display
 * and the purchase action.
 */
using UnityEngine;

namespace Scenarios.Shop
{
    public interface IPurchasableItem
    {
        void PurchaseItem();

        Sprite GetPurchasableImage();

        Vector3 GetSpriteLocalScale();

        Color GetSpriteColor();

        int GetCost();

        /// <summary>
        /// When followMousePosition is left false, the tooltip is placed from position and offset.
        /// </summary>
        void ShowTooltip(Vector3 position, Vector3 offset, bool followMousePosition = false);

        bool GetUnlocked();
    }
}
