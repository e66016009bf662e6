/*
 * Holds the player's gold in a lazily created singleton that survives scene loads, and broadcasts
 * every change through static events. AddGold and RemoveGold adjust the total and update run
 * statistics when a run is active. They then raise OnGoldAdded or OnGoldRemoved with the previous
 * amount, the signed change and a silent flag.
 */
using System;
using Saving;
using UnityEngine;

namespace Currency
{
    public class CurrencyManager : MonoBehaviour
    {
        public delegate void CurrencyEvent(int originalAmount, int currencyChange, bool silent);
        public static CurrencyEvent OnGoldAdded;
        public static CurrencyEvent OnGoldRemoved;
        public static Action OnUpdateGoldTextRequest;

        private static CurrencyManager _instance;

        public static CurrencyManager Instance
        {
            get 
            {
                if (_instance == null)
                {
                    // AddComponent runs Awake at once, which registers this new object as the
                    // instance and marks it to persist across scenes.
                    _instance = new GameObject("CurrencyManager").AddComponent<CurrencyManager>();
                }
                return _instance;
            }
        }

        public int GoldAmount { get; protected set; }

        public void ClearGold()
        {
            // Runs silently and is excluded from coinsSpent, so clearing the gold is not counted
            // as spending.
            RemoveGold(GoldAmount, true, false);
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                // A second manager destroys its whole GameObject, not only the component, so the
                // first instance stays the only one.
                Destroy(gameObject);
            }
        }

        public void AddGold(int amount, bool silent = false)
        {
            int originalAmount = GoldAmount;
            // The amount is applied as given, with no clamp; CanAfford is the check offered to
            // callers.
            GoldAmount += amount;

            if (StaticGameData.CurrentRunStats != null)
                StaticGameData.CurrentRunStats.coinsEarned += amount;

            OnGoldAdded?.Invoke(originalAmount, amount, silent);
        }

        public void GoldAddedUpdateTextRequest()
        {
            OnUpdateGoldTextRequest?.Invoke();
        }

        public void RemoveGold(int amount, bool silent = false, bool collectStats = true)
        {
            int originalAmount = GoldAmount;
            GoldAmount -= amount;

            if (StaticGameData.CurrentRunStats != null & collectStats)
                StaticGameData.CurrentRunStats.coinsSpent += amount;

            // The change is passed negated: removing 30 from 100 raises (100, -30, silent).
            OnGoldRemoved?.Invoke(originalAmount, -amount, silent);
        }

        public bool CanAfford(int amount)
        {
            return GoldAmount >= amount;
        }
    }
}
