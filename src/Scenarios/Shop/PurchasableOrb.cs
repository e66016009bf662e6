/*
 * Wraps an orb prefab as a shop item. The constructor reads its sprite renderer, attack and rarity
 * once, and the other methods answer the shop from those cached parts. The price comes from
 * rarity, is lowered for stone attacks and is multiplied by the shop's cost multiplier. Buying
 * adds the prefab to the deck through the deck manager.
 */
using System;
using DG.Tweening;
using PeglinUI.PostBattle;
using Saving;
using UnityEngine;

namespace Scenarios.Shop
{
    public class PurchasableOrb : IPurchasableItem
    {
        private GameObject _orbPrefab;
        private DeckManager _deckManager;
        private SpriteRenderer _sr;
        private Battle.Attacks.Attack _attack;
        private int _cost;
        private int _costMultiplier;

        public PurchasableOrb(GameObject orbPrefab, DeckManager dm, int costMultiplier)
        {
            _orbPrefab = orbPrefab;
            _deckManager = dm;
            _sr = _orbPrefab.GetComponentInChildren<SpriteRenderer>();
            _attack = _orbPrefab.GetComponent<Battle.Attacks.Attack>();
            _costMultiplier = costMultiplier;
            // Common and any unlisted rarity cost 15, uncommon 25 and rare 35. A stone attack then
            // takes 10 off, so a stone common orb's base is 5.
            switch (_orbPrefab.GetComponent<PachinkoBall>().orbRarity)
            {
                default:
                    _cost = 15;
                    break;
                case PachinkoBall.OrbRarity.COMMON:
                    _cost = 15;
                    break;
                case PachinkoBall.OrbRarity.UNCOMMON:
                    _cost = 25;
                    break;
                case PachinkoBall.OrbRarity.RARE:
                    _cost = 35;
                    break;
            }

            if (_attack.IsStone)
            {
                _cost -= 10;
            }
        }

        public void PurchaseItem()
        {
            _deckManager.AddOrbToDeck(_orbPrefab);
        }

        public Sprite GetPurchasableImage()
        {
            return _sr.sprite;
        }

        public Vector3 GetSpriteLocalScale()
        {
            // Enlarged by 1.5 for the shop slot. PreviewShopItem halves orb scales again, so its
            // preview lands at 0.75 of the sprite's own scale.
            return _sr.transform.localScale * 1.5f;
        }

        public Color GetSpriteColor()
        {
            return _sr.color;
        }

        /// <summary>
        /// Base cost times multiplier: an uncommon stone orb with multiplier 2 costs (25 - 10) * 2
        /// = 30.
        /// </summary>
        public int GetCost()
        {
            return _cost*_costMultiplier;
        }

        public void ShowTooltip(Vector3 position, Vector3 offset, bool followMousePosition = false)
        {
            TooltipManager.Instance.ShowTooltipOrb(_attack, position, offset, followMousePosition);
        }

        /// <summary>
        /// Counts as unlocked if its localisation name is already unlocked or only queued for
        /// unlock. ShopItem shows the new-reward icon when this is false.
        /// </summary>
        public bool GetUnlocked()
        {
            return PersistentPlayerData.Instance.UnlockedOrbs.Contains(_attack.locNameString) || PersistentPlayerData.Instance.QueuedOrbUnlocks.Contains(_attack.locNameString);
        }

        public void ShowUpgradeDetailsPanel(UpgradeConfirmationOrbInspect panel)
        {
            panel.PopulateForNewOrb(_orbPrefab, GetCost());
        }
    }
}
