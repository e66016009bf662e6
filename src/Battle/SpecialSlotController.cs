/*
 * Runs relic effects on the pegboard's bottom slots. Once at start and after every battle turn, it
 * shuffles the five fixed multiplier amounts. With the slot-multiplier relic, it assigns them to
 * the slot triggers in order. With the portal relic, the slot that drew -1 gets a portal. When a
 * ball enters a slot, that slot's multiplier is added to the battle's damage, and a slot that drew
 * -2 may also hurt the player. Static actions let other code place the inhale zone over the first
 * or last slot, or hide it.
 */
using System;
using System.Linq;
using Battle.Enemies;
using Battle.Pachinko.Obstacles;
using Cruciball;
using DG.Tweening;
using PeglinUtils;
using Relics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Battle {
public class SpecialSlotController : MonoBehaviour {
    public CruciballManager cruciballManager;
    public RelicManager relicManager;
    public SlotTrigger[] slotTriggers;

    //Relic Slot multipliers
    private readonly float[] _slotMultipliersRelicAmounts = {-2, -1, 1, 2, 2};
    
    //Colors
    public Color topPortalColor = new(0, 0.396f, 1);
    public Color bottomPortalColor = new(0.8f, 0.35f, 0);
    
    //Inhale Zone
    public static Action PlaceInhaleZoneRequest = delegate { };
    /// <summary>
    /// Both request actions start as empty delegates, so callers can invoke them even when no
    /// controller is listening.
    /// </summary>
    public static Action RemoveInhaleZoneRequest = delegate { };
    private PegboardSlotInhale _pegboardSlotInhale;
    private BattleController _battleController;
    private PlayerHealthController _playerHealthController;

    /// <summary>
    /// Every subscription here is removed in OnDisable, so a disabled controller gets no events.
    /// </summary>
    private void OnEnable() {
        BattleController.OnTurnComplete += BattleTurnComplete;
        SlotTrigger.onSlotTriggerActivated += SlotActivated;

        PlaceInhaleZoneRequest += MoveInhaleZone;
        RemoveInhaleZoneRequest += RemoveInhaleZone;
    }

    private void OnDisable() {
        BattleController.OnTurnComplete -= BattleTurnComplete;
        SlotTrigger.onSlotTriggerActivated -= SlotActivated;
        
        PlaceInhaleZoneRequest -= MoveInhaleZone;
        RemoveInhaleZoneRequest -= RemoveInhaleZone;
    }

    private void Awake() {
        // The true argument finds the inhale zone even while its object is inactive, as it is
        // after RemoveInhaleZone.
        _pegboardSlotInhale = GetComponentInChildren<PegboardSlotInhale>(true);
        _battleController = FindObjectOfType<BattleController>();
        _playerHealthController = FindObjectOfType<PlayerHealthController>();
    }

    private void Start() {
        if (relicManager.RelicEffectActive(RelicEffect.SLOT_MULTIPLIERS)) {
            SlotManager[] slotManagers = GetComponentsInChildren<SlotManager>();
            if (slotManagers != null && slotManagers.Length != 0) {
                foreach (SlotManager slotManager in slotManagers) {
                    slotManager.ConfigureForBattle();
                }
            }
        }

        // Runs the per-turn setup once, so the first turn already has shuffled multipliers and
        // portals.
        BattleTurnComplete();
    }

    private void BattleTurnComplete() {
        // Shuffled every turn even without the multiplier relic, so the portal relic alone still
        // moves the portal.
        _slotMultipliersRelicAmounts.Shuffle();
        
        if (relicManager.RelicEffectActive(RelicEffect.SLOT_MULTIPLIERS)) {
            for (int s = 0; s < slotTriggers.Length; s++) {
                // Indexes the five amounts by trigger position, so this needs no more than five
                // slot triggers.
                slotTriggers[s].multiplier = _slotMultipliersRelicAmounts[s];
            }
        }
        
        if (relicManager.RelicEffectActive(RelicEffect.SLOT_PORTAL)) {
            // Loops over all five amounts, so this needs at least five triggers. The float
            // comparison with a tolerance finds the slot that drew -1.
            for (int s = 0; s < _slotMultipliersRelicAmounts.Length; s++) {
                slotTriggers[s].TogglePortal(Math.Abs(_slotMultipliersRelicAmounts[s] - -1) < 0.001f, bottomPortalColor);
            }
        }
    }

    private void SlotActivated(int index) {
        if (_battleController != null && !_battleController.IsNavigating() && _battleController && relicManager.AttemptUseRelic(RelicEffect.SLOT_MULTIPLIERS)) {
            // Judged from the shuffled amount, not the trigger's multiplier; only -2 counts as a
            // penalty.
            bool isPenalty = _slotMultipliersRelicAmounts[index] < -1f;
            float multiplier = slotTriggers[index].multiplier;
            _battleController.AddDamageMultiplier(multiplier);
            
            // SUPER_BOOTS is tried only on a penalty, and using it spares the player the
            // misnavigation damage.
            if (isPenalty && _playerHealthController != null && !relicManager.AttemptUseRelic(RelicEffect.SUPER_BOOTS)) {
                _playerHealthController.Damage(cruciballManager.GetModifiedMisnavigationDamage());
            }
        }
    }

    private void MoveInhaleZone() {
        _pegboardSlotInhale.gameObject.SetActive(true);
        
        Vector3 inhalePosition = _pegboardSlotInhale.transform.position;
        // A coin flip picks the first or last slot. Only X moves, so the zone keeps its height and
        // depth.
        int index = Random.value >= 0.5f ? 0 : slotTriggers.Length - 1;
        inhalePosition.x = slotTriggers[index].transform.position.x;
        _pegboardSlotInhale.transform.position = inhalePosition;
    }

    private void RemoveInhaleZone() {
        _pegboardSlotInhale.gameObject.SetActive(false);
    }
}
}
