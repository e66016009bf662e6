/*
 * Runs the post-battle reward screen: heal, extra max HP, upgrading an owned orb, adding a
 * suggested orb, and then an optional relic choice. One of the Configure methods must run before
 * Start, which either sets up the main options or, in RELIC state, leaves the relic panel for the
 * intro to finish. Clicks arrive through the static UpgradeOption.OnUpgradeOptionClicked event.
 * Each inspect step puts the chosen orb or relic button in _stagedUpgrade, and the matching
 * confirm step reads it back. Prices go up after each purchase. Skipping or accepting ends in
 * CloseAndMoveOn, which animates the panel out, raises OnBattleUpgradeOver and deactivates the
 * canvas.
 */
using System.Collections;
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using Battle.StatusEffects;
using Coffee.UIEffects;
using Currency;
using Data;
using DG.Tweening;
using I2.Loc;
using Map;
using PeglinUI.ControllerSupport;
using PeglinUI.OrbDisplay;
using PeglinUtils;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace PeglinUI.PostBattle
{
    /// <summary>
    /// Its State decides which panel is live and how SKIP, inspect and accept clicks are handled.
    /// </summary>
    public class BattleUpgradeCanvas : MonoBehaviour
    {
        [Header("External Panels")]
        [SerializeField]
        private CanvasGroup _mainCanvasGroup;
        [SerializeField]
        private UpgradeConfirmationRelic _upgradeConfirmationRelic;
        [SerializeField]
        private UpgradeConfirmationOrbInspect _upgradeConfirmationOrbInspect;
        [SerializeField]
        private UpgradeConfirmationOrbUpgrade _upgradeConfirmationOrbUpgrade;
        /// <summary>
        /// Its width is tweened from _minPanelWidth to its layout width on open and back to
        /// _minPanelWidth on close; if it is null, both animations are skipped.
        /// </summary>
        [SerializeField]
        private RectTransform _panelToScale;
        [SerializeField]
        private GameObject _ballInventoryPanel;
        [SerializeField]
        private GameObject _mainOptionsPanel;
        [SerializeField]
        private GameObject _relicPanel;
        
        [Header("Panel Elements")]
        [SerializeField]
        private PopulateSuggestionOrbs _suggestionOrbs;
        [SerializeField]
        private Button _upgradeButton;
        [SerializeField]
        private Button _healButton;
        [SerializeField]
        private Sprite _healButtonEmptyImage;
        [SerializeField]
        private Button _maxHPButton;
        [SerializeField]
        private Button _skipButton;

        [Header("Managers")]
        private DeckManager _deckManager;
        [SerializeField]
        private Cruciball.CruciballManager _cruciballManager;
        [SerializeField]
        private Relics.RelicManager _relicManager;
        private PlayerHealthController _playerHealthController;

        /// <summary>
        /// Holds the orb prefab or the relic button picked in an inspect step. Each inspect click
        /// overwrites it, and the matching confirm step acts on whatever it holds at that moment.
        /// </summary>
        private GameObject _stagedUpgrade;

        /// <summary>
        /// Defaults to MAIN; SetupRelicGrant switches it to RELIC, and it never goes back.
        /// </summary>
        private State _state;
        
        /// <summary>
        /// Each of these two purchases can be made only once per canvas instance.
        /// </summary>
        private bool _hasHealed;
        private bool _hasIncreasedMaxHP;

        [Header("Variables")]
        [SerializeField]
        private float _minPanelWidth = 42.0f;

        /// <summary>
        /// Running prices for this canvas. They start at the defaults, are doubled once in setup
        /// when DOUBLE_COINS_AND_PRICES is active, and rise after purchases. The heal price is also
        /// charged for the max HP option.
        /// </summary>
        private int _currentHealCost = DEFAULT_HEAL_COST;
        private int _currentAddOrbCost = DEFAULT_ADD_COST;
        private int _currentUpgradeOrbCost = DEFAULT_UPGRADE_COST;
        private static readonly int DEFAULT_ADD_COST = 25;
        private static readonly int DEFAULT_HEAL_COST = 25;
        private static readonly int DEFAULT_UPGRADE_COST = 25;
        /// <summary>
        /// Example: successive orb upgrades cost 25, 35, 45 without the doubling relic and 50, 70,
        /// 90 with it.
        /// </summary>
        private static readonly int ADD_ORB_PRICE_INCREASE = 5;
        private static readonly int UPGRADE_ORB_PRICE_INCREASE = 10;

        private Color _upgradeButtonDefaultColor;

        private SeededBattleNodeData _seededBattleData;

        public delegate void BattleUpgradeOver();
        /// <summary>
        /// Starts as an empty delegate so invoking it never fails when nobody has subscribed.
        /// </summary>
        public static BattleUpgradeOver OnBattleUpgradeOver = delegate { };
        //If the game scene is open
        public static bool isOpen = false;

        public enum State
        {
            MAIN,
            RELIC
        }
        
        /// <summary>
        /// Subscribes to the shared click event for as long as the canvas is enabled;
        /// CloseAndMoveOn unsubscribes earlier so that clicks during the fade-out are ignored.
        /// </summary>
        private void OnEnable()
        {
            BattleUpgradeCanvas.isOpen = true;
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
            _upgradeConfirmationOrbInspect.Init(_deckManager, _relicManager, _cruciballManager);
        }

        private void OnDisable()
        {
            BattleUpgradeCanvas.isOpen = false;
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
        }

        /// <summary>
        /// Caches the upgrade button's colour so CheckForUpgradeButtonEnabled can restore it after
        /// greying the button out.
        /// </summary>
        void Start()
        {
            _upgradeButtonDefaultColor = _upgradeButton.GetComponent<Image>().color;

            //this is here instead of OnEnable so that cruciball can have a chance to load
            if (_state == State.MAIN)
                SetUpPostBattleOptions();

            // The selection arrow stays hidden until the intro tween ends; FinishIntroLerp turns
            // it back on.
            if (_state == State.RELIC)
            {
                RelicButtonHandleInput relicInput = GetComponentInChildren<RelicButtonHandleInput>();
                if(relicInput != null && relicInput.selectionArrow != null)
                    relicInput.selectionArrow.gameObject.SetActive(false);
            }

            if(_panelToScale != null)
            {
                // The tween runs from the narrow goal width up to the current size.
                // SetUpdate(true) makes it run on unscaled time, so it still plays while the time
                // scale is zero.
                Vector2 goalArea = _panelToScale.sizeDelta;
                goalArea.x = _minPanelWidth;
                _panelToScale.DOSizeDelta(_panelToScale.sizeDelta, 0.65f).From(goalArea).SetUpdate(true).
                    onComplete += FinishIntroLerp;
            }
            else
            {
                this.FinishIntroLerp();
            }

            GetComponent<Canvas>().worldCamera = Camera.main;
        }

        /// <summary>
        /// Only acts in RELIC state. It points the arrow at the first relic button and asks every
        /// relic button to realign itself once the panel has reached full size.
        /// </summary>
        private void FinishIntroLerp()
        {
            if (_state == State.RELIC)
            {
                var relicButtons = GetComponentsInChildren<RelicButtonHandleInput>();
                if (relicButtons != null && relicButtons.Length > 0)
                {
                    relicButtons[0].selectionArrow.gameObject.SetActive(true);
                    foreach (var handleInput in relicButtons)
                    {
                        handleInput.StartFixAlignmentRoutine();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the references that SetUpPostBattleOptions needs, so it must be called before
        /// Start.
        /// </summary>
        public void ConfigureForPostBattleRewards(DeckManager deckManager, PlayerHealthController playerHealthController, SeededBattleNodeData seededBattleData)
        {
            _deckManager = deckManager;
            _playerHealthController = playerHealthController;
            _seededBattleData = seededBattleData;
        }

        /// <summary>
        /// Switches to RELIC state straight away, so Start skips the main options. Treasure grants
        /// start from one relic and never get the orb-relic bonus.
        /// </summary>
        public void ConfigureForRelicGrantOnly(Relics.RelicRarity rarity)
        {
            SetupRelicGrant(rarity, isTreasure: true);
        }

        /// <summary>
        /// Guard order: a missing deck manager hides the canvas; a missing health controller only
        /// logs an error and stops; a boss room in the release demo hides the canvas without any
        /// rewards.
        /// </summary>
        public void SetUpPostBattleOptions()
        {
            if (_deckManager == null)
            {
                Debug.LogWarning("BattleUpgradeCanvas::OnEnable(): No DeckManager set. Did you leave this enabled when it shouldn't be?");
                gameObject.SetActive(false);
                return;
            }

            
            if (_playerHealthController == null)
            {
                Debug.LogError("BattleUpgradeCanvas::OnEnable(): No PlayerHealthController set");
                return;
            }

            if (ReleaseDemoManager.ReleaseDemoActive && StaticGameData.currentNode != null && StaticGameData.currentNode.RoomType == Worldmap.RoomType.BOSS)
            {
                gameObject.SetActive(false);
                return;
            }
            // Looked up again by the Player tag; this lookup, not the configured controller,
            // receives the automatic heals below.
            PlayerHealthController healthController = GameObject.FindWithTag("Player")?.GetComponent<PlayerHealthController>();
            if(healthController != null)
            {
                // AttemptUseRelic both checks for the relic and records its use. The 4 HP heal
                // applies only while the player has the Ballwark status.
                if (_relicManager.AttemptUseRelic(Relics.RelicEffect.HEAL_WITH_BALLWARK))
                {
                    PlayerStatusEffectController playerStatusEffectController = healthController.GetComponentInChildren<PlayerStatusEffectController>();
                    if(playerStatusEffectController != null && playerStatusEffectController.HasEffect(StatusEffectType.Ballwark))
                        healthController.Heal(4f);
                }
                
                // After a boss, the player heals to full, or by half of max HP rounded up if the
                // cruciball setting applies; for example, a max of 75 heals Ceil(37.5) = 38.
                if(StaticGameData.currentNode != null && StaticGameData.currentNode.RoomType == Worldmap.RoomType.BOSS)
                {
                    if (_cruciballManager.LessHealingFromBosses())
                        healthController.Heal(Mathf.Ceil(healthController.MaxHealth / 2.0f));
                    else
                        healthController.HealToFull();
                }
            }
            else
            {
                Debug.LogError("PlayerHealthController reference missing after battle!");
            }

            // Applied once per setup, so each base price goes from 25 to 50 before any purchase.
            if (_relicManager.RelicEffectActive(Relics.RelicEffect.DOUBLE_COINS_AND_PRICES))
            {
                _currentHealCost *= 2;
                _currentAddOrbCost *= 2;
                _currentUpgradeOrbCost *= 2;
            }

            _suggestionOrbs.Initialize(_currentAddOrbCost, _seededBattleData);

            _upgradeButton.GetComponentInChildren<SimpleCostText>().SetGold(_currentUpgradeOrbCost);
            CheckForUpgradeButtonEnabled();

            _skipButton.gameObject.SetActive(true);


            // The max HP option's parent is shown only while INC_MAX_HP_IF_FULL_HP is active.
            _maxHPButton.transform.parent.gameObject.SetActive(_relicManager.RelicEffectActive(Relics.RelicEffect.INC_MAX_HP_IF_FULL_HP));

            // The includeInactive flag finds the cost text even when the parent was just hidden
            // above.
            _maxHPButton.GetComponentInChildren<SimpleCostText>(true).SetGold(_currentHealCost);

            this.CheckIfHealthChanged();
        }

        /// <summary>
        /// Checks in order: if no orb can be upgraded, it plays the invalid sound; if the price is
        /// too high, it shows the unaffordable feedback. Otherwise it swaps the main options for an
        /// inventory grid limited to upgradeable orbs.
        /// </summary>
        public void ShowInventoryForUpgrade()
        {
            if(_deckManager.GetUpgradeableOrbs().Count <= 0)
            {
                UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
                return;
            }

            if(!CurrencyManager.Instance.CanAfford(_currentUpgradeOrbCost))
            {
                _upgradeButton.GetComponentInChildren<SimpleCostText>()?.AttemptUnaffordablePurchase();
                return;
            }

            _mainOptionsPanel.SetActive(false);
            _ballInventoryPanel.GetComponentInChildren<InventoryGridPopulator>(true).onlyShowUpgrades = true;
            _ballInventoryPanel.SetActive(true);
        }

        public void BackFromInventory()
        {
            _mainOptionsPanel.gameObject.SetActive(true);
            _ballInventoryPanel.SetActive(false);
        }

        private void CloseAdditionalWindows()
        {
            _ballInventoryPanel.SetActive(false);
        }

        /// <summary>
        /// Ignores all clicks while the game is paused or the inventory view is open.
        /// </summary>
        private void HandleUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton = null, GameObject chosen = null)
        {
            if (PauseMenu.Paused || InventoryViewController.isOpen)
                return;

			switch(type)
			{
                // A heal is refused when it is unaffordable, already used, or the player is at
                // full health, and each refusal gives its own feedback.
                case UpgradeOption.UpgradeType.HEALTH_HEAL:
                    if(!CurrencyManager.Instance.CanAfford(_currentHealCost))
                    {
                        _healButton.GetComponentInChildren<SimpleCostText>()?.AttemptUnaffordablePurchase();
                        break;
                    }
                    if(_hasHealed)
                    {
                        UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
                        break;
                    }

                    if(_playerHealthController.CurrentHealth >= _playerHealthController.MaxHealth)
                    {
                        UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
                        break;
                    }

                    _hasHealed = true;
                    // Gold is taken only after the heal succeeds; the button is then faded out and
                    // left unclickable.
                    this._playerHealthController.HealEndOfBattleAmount();

                    CurrencyManager.Instance.RemoveGold(_currentHealCost, false, true);

                    CloseAdditionalWindows();

                    float transitionTime = 0.35f;
                    _healButton.GetComponent<Button>().transition = Selectable.Transition.None;
                    _healButton.GetComponent<Image>().sprite = _healButtonEmptyImage;
                    _healButton.GetComponentInChildren<CanvasGroup>().DOFade(0.0f, transitionTime);

                    break;
                // Unlike the heal, this option does not check current health. It charges the heal
                // price, adds 4 max HP and refreshes the heal button, whose full-health state may
                // now have changed.
                case UpgradeOption.UpgradeType.MAX_HP_INC:
                    if(!CurrencyManager.Instance.CanAfford(_currentHealCost))
                    {
                        _maxHPButton.GetComponentInChildren<SimpleCostText>()?.AttemptUnaffordablePurchase();
                        break;
                    }
                    if(_hasIncreasedMaxHP)
                    {
                        UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
                        break;
                    }

                    _hasIncreasedMaxHP = true;

                    _relicManager.AttemptUseRelic(Relics.RelicEffect.INC_MAX_HP_IF_FULL_HP);
                    this._playerHealthController.AdjustMaxHealth(4f);
                    this.CheckIfHealthChanged();
                    

                    CurrencyManager.Instance.RemoveGold(_currentHealCost, false, true);

                    CloseAdditionalWindows();
                    
                    _maxHPButton.GetComponent<Button>().transition = Selectable.Transition.None;
                    transitionTime = 0.35f;
                    var buttonUIEffect = _maxHPButton.GetComponent<UIEffect>();
                    DOTween.To(()=> buttonUIEffect.effectFactor, x=> buttonUIEffect.effectFactor = x, 1.0f, transitionTime);
                    _maxHPButton.GetComponent<Image>().DOColor(Color.white, transitionTime);
                    _maxHPButton.GetComponentInChildren<CanvasGroup>().DOFade(0.0f, transitionTime);
                    break;

                // Opens the upgrade confirmation popup for the chosen orb at the current upgrade
                // price; setActiveOnReturn tells controller navigation which button to reselect
                // when the popup closes.
                case UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE:
                    if(_deckManager.GetUpgradeableOrbs().Count <= 0)
                    {
                        UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
                        break;
                    }
                    
                    _stagedUpgrade = chosen;
                    _upgradeConfirmationOrbUpgrade.gameObject.SetActive(true);
                    _upgradeConfirmationOrbUpgrade.Populate(_stagedUpgrade, _currentUpgradeOrbCost);
                    _upgradeConfirmationOrbUpgrade.GetComponent<PeglinUI.ControllerSupport.SubMenuControllerConnection>().setActiveOnReturn = clickedButton;

                    break;

                // Upgrades the orb staged by the last inspect, charges the current price and then
                // raises it by 10, or by 20 with the doubling relic (for example 25 → 35 or 50 →
                // 70).
                case UpgradeOption.UpgradeType.UPGRADE_CONFIRMED:
                    _deckManager.UpgradeSpecificOrb(_stagedUpgrade);
                    CloseAdditionalWindows();
                    CurrencyManager.Instance.RemoveGold(_currentUpgradeOrbCost, false, true);

                    _currentUpgradeOrbCost += _relicManager.RelicEffectActive(Relics.RelicEffect.DOUBLE_COINS_AND_PRICES) ? 2 * UPGRADE_ORB_PRICE_INCREASE : UPGRADE_ORB_PRICE_INCREASE;
                    _upgradeButton.GetComponentInChildren<SimpleCostText>().SetGold(_currentUpgradeOrbCost);

                    UIButtonClickEventDispatcher.OnUIButtonClicked?.Invoke(ButtonSfx.UpgradeOrb);
                    this.CheckForUpgradeButtonEnabled();

                    _mainOptionsPanel.SetActive(true);
                    _upgradeConfirmationOrbUpgrade.gameObject.SetActive(false);

                    break;

                // The price shown is the running add cost plus the orb's own
                // PostBattleAddLevelCostMod.
                case UpgradeOption.UpgradeType.INSPECT_NEW_ORB:
                    _stagedUpgrade = chosen;
                    _upgradeConfirmationOrbInspect.gameObject.SetActive(true);
                    _upgradeConfirmationOrbInspect.PopulateForNewOrb(_stagedUpgrade, 
                        this._currentAddOrbCost + _stagedUpgrade.GetComponent<Attack>().PostBattleAddLevelCostMod);
                    _upgradeConfirmationOrbInspect.GetComponent<PeglinUI.ControllerSupport.SubMenuControllerConnection>().setActiveOnReturn = clickedButton;
                    break;

                case UpgradeOption.UpgradeType.NEW_ORB_CONFIRMED:
                    // The orb's cost modifier is added once, and added a second time under the
                    // doubling relic. Example: a running cost of 50 (doubled) with a modifier of
                    // 10 gives 50 + 10 + 10 = 70.
                    int overallModCost = _stagedUpgrade.GetComponent<Attack>().PostBattleAddLevelCostMod;
                    int addOrbCost = this._currentAddOrbCost + overallModCost;
                    if (this._relicManager.RelicEffectActive(Relics.RelicEffect.DOUBLE_COINS_AND_PRICES))
                    {
                        addOrbCost += overallModCost;
                    }

                    if (CurrencyManager.Instance.CanAfford(addOrbCost))
                    {
                        _deckManager.AddOrbToDeck(_stagedUpgrade);
                        CloseAdditionalWindows();

                        // With UPGRADE_ADDED_ORBS active, adding an orb can change the values
                        // shown on the heal button, so it is refreshed.
                        if (_relicManager.RelicEffectActive(Relics.RelicEffect.UPGRADE_ADDED_ORBS))
                            CheckIfHealthChanged();

                        UIButtonClickEventDispatcher.OnUIButtonClicked?.Invoke(ButtonSfx.AddOrb);
                        this.CheckForUpgradeButtonEnabled();
                        
                        CurrencyManager.Instance.RemoveGold(addOrbCost, false, true);

                        // The running add cost rises by 10 with the doubling relic and by 5
                        // otherwise, so 25 becomes 30. All suggestion prices are then refreshed,
                        // and the add button of the orb just bought is disabled.
                        _currentAddOrbCost += _relicManager.RelicEffectActive(Relics.RelicEffect.DOUBLE_COINS_AND_PRICES) ? (2 * ADD_ORB_PRICE_INCREASE) : 5;
                        _suggestionOrbs.UpdateOrbAdditionCosts(_currentAddOrbCost);
                        _suggestionOrbs.DisableAddButton(_stagedUpgrade);

                        _mainOptionsPanel.SetActive(true);
                        _upgradeConfirmationOrbInspect.gameObject.SetActive(false);
                    }
                    else if (clickedButton)
                    {
                        clickedButton.GetComponentInChildren<SimpleCostText>()?.AttemptUnaffordablePurchase();
                    }

                    break;

                // In RELIC state the staged object is the clicked relic button itself; the relic
                // is read from its icon and shown in the confirmation popup at a price of 0.
                case UpgradeOption.UpgradeType.INSPECT_RELIC:
                    if (this._state == State.RELIC && clickedButton)
                    {
                        _stagedUpgrade = clickedButton;

                        Relics.Relic relic = clickedButton.GetComponentInChildren<RelicIcon>().relic;
                        RelicIcon.HideTooltip?.Invoke(false);

                        this._upgradeConfirmationRelic.gameObject.SetActive(true);
                        this._upgradeConfirmationRelic.Populate(relic, 0);
                        this._upgradeConfirmationRelic.GetComponent<PeglinUI.ControllerSupport.SubMenuControllerConnection>().setActiveOnReturn = clickedButton;
                    }
					
                    break;

                // The relic granted comes from _stagedUpgrade, the button staged by the last
                // INSPECT_RELIC, not from the accept button that was clicked.
                case UpgradeOption.UpgradeType.ACCEPT_RELIC:
                    if (this._state == State.RELIC && clickedButton)
                    {
                        UIButtonClickEventDispatcher.OnUIButtonClicked?.Invoke(ButtonSfx.AddRelic);
                        Relics.Relic relic = _stagedUpgrade.GetComponentInChildren<RelicIcon>().relic;
                        RelicIcon.HideTooltip?.Invoke(false);
                        UIButtonClickEventDispatcher.OnUIButtonClicked?.Invoke(ButtonSfx.AddRelic);
                        this.AcceptRelic(relic);
                    }
					
					break;

                // In RELIC state a skip closes the screen straight away; in MAIN state it goes
                // through FinishUpgradeStep, which may still open a relic choice.
                case UpgradeOption.UpgradeType.SKIP:
                    if (this._state == State.RELIC)
                        this.CloseAndMoveOn();
                    else
                        this.FinishUpgradeStep(forceSkipRelic: false);
					break;
			}
		}

        /// <summary>
        /// A UIEffect factor of 1 greys the heal button. This is set when health is full and no
        /// heal has been bought, cleared when health is below max, and left as it was once a heal
        /// has been bought.
        /// </summary>
        private void CheckIfHealthChanged()
        {
            //change button states
            if (_playerHealthController.CurrentHealth >= _playerHealthController.MaxHealth)
            {
                if(!_hasHealed)
                    _healButton.GetComponent<UIEffect>().effectFactor = 1.0f;
            }
            else
            {
                _healButton.GetComponent<UIEffect>().effectFactor = 0.0f;
            }

            //update description
            _healButton.GetComponentInChildren<Localize>().Term = "Menu/post_battle_heal_percent";
            // The heal percent is sent as a whole number: an endOfBattleHealPercent of 0.2 becomes
            // "20".
            LocalizationParamsManager localizedParams = _healButton.GetComponentInChildren<LocalizationParamsManager>();
            localizedParams.SetParameterValue("POST_BATTLE_HEAL_PERCENT", 
                Mathf.RoundToInt(this._playerHealthController.endOfBattleHealPercent * 100.0f).ToString(System.Globalization.CultureInfo.InvariantCulture));
            localizedParams.SetParameterValue("POST_BATTLE_HEAL_AMOUNT", 
                this._playerHealthController.endOfBattleHealAmount.ToString());

            _healButton.GetComponentInChildren<SimpleCostText>().SetGold(_currentHealCost);
        }

        /// <summary>
        /// Fades the upgrade button to grey and white over 0.35 s when no orb can be upgraded, and
        /// back to its default look otherwise; it runs after setup and after each orb is added or
        /// upgraded.
        /// </summary>
        private void CheckForUpgradeButtonEnabled()
        {
            //we really don't want to cache stuff here so just brute force object gets as needed
            UIEffect buttonUIEffect = _upgradeButton.GetComponent<UIEffect>();
            Image buttonImage = _upgradeButton.GetComponent<Image>();

            float transitionTime = 0.35f;
            if(_deckManager.GetUpgradeableOrbs().Count <= 0)
            {
                DOTween.To(()=> buttonUIEffect.effectFactor, x=> buttonUIEffect.effectFactor = x, 1.0f, transitionTime);
                buttonImage.DOColor(Color.white, transitionTime);
            }
            else
            {
                DOTween.To(()=> buttonUIEffect.effectFactor, x=> buttonUIEffect.effectFactor = x, 0.0f, transitionTime);
                buttonImage.DOColor(_upgradeButtonDefaultColor, transitionTime);
            }
        }

        /// <summary>
        /// Rarity order: a pending StaticGameData override wins and is reset to NONE so it is used
        /// only once; otherwise the battle's granted rarity is used. With NONE, with
        /// forceSkipRelic, or with no loaded map data, the screen closes.
        /// </summary>
        public void FinishUpgradeStep(bool forceSkipRelic = false)
        {
            //make sure this is closed, as it uses stages
            CloseAdditionalWindows();
            //else do the relics stuff
            if(!forceSkipRelic && StaticGameData.dataToLoad != null)
            {
                MapDataBattle battleData = StaticGameData.dataToLoad as MapDataBattle;
                Relics.RelicRarity relicRarity = Relics.RelicRarity.NONE;
                if(StaticGameData.relicRarityOverride != Relics.RelicRarity.NONE)
                {
                    relicRarity = StaticGameData.relicRarityOverride;
                    StaticGameData.relicRarityOverride = Relics.RelicRarity.NONE;
                }
                else if(battleData != null && battleData.grantedRelicRarity != Relics.RelicRarity.NONE)
                {
                    relicRarity = battleData.grantedRelicRarity;
                }

                //setup relic rarity
                if(relicRarity != Relics.RelicRarity.NONE)
                {
                    SetupRelicGrant(relicRarity);
                    return;
                }
            }

            CloseAndMoveOn();
        }

        /// <summary>
        /// Number of relics offered: 1 by default, 3 for BOSS and 2 for RARE unless it is a
        /// treasure grant. One more is added in the mimic miniboss map, one more for
        /// ADDITIONAL_ORB_RELIC_OPTIONS outside treasure, and one more for
        /// ADDITIONAL_PEGLIN_CHOICES. For example, a RARE grant in the mimic map with the last
        /// relic gives 2 + 1 + 1 = 4.
        /// </summary>
        private void SetupRelicGrant(Relics.RelicRarity rarity, bool isTreasure = false)
        {
            this._state = State.RELIC;
            this._mainOptionsPanel.gameObject.SetActive(false);
            this._relicPanel.SetActive(true);

            RelicIcon[] uiRelicIcons = this._relicPanel.GetComponentsInChildren<RelicIcon>();

            int relicsToShow = 1; //standard battle reward
            if(isTreasure)
            {
                relicsToShow = 1;
            }
            else if(rarity == Relics.RelicRarity.BOSS)
            {
                relicsToShow = 3;
            }
            else if(rarity == Relics.RelicRarity.RARE)
            {
                relicsToShow = 2;
            }

            //if within the mimic miniboss, show an additional relic
            MapDataBattle battleData = StaticGameData.dataToLoad as MapDataBattle;
            if(battleData != null && battleData.name == "MimicMinibossMapData")
                relicsToShow++;

            if (this._relicManager.AttemptUseRelic(Relics.RelicEffect.ADDITIONAL_ORB_RELIC_OPTIONS) && !isTreasure)
            {
                relicsToShow++;
            }

            if (this._relicManager.AttemptUseRelic(Relics.RelicEffect.ADDITIONAL_PEGLIN_CHOICES))
            {
                relicsToShow++;
            }

            


            Relics.Relic[] orderedRelics;
            // With a seed set, the relics are taken from the relic manager's queue and passed
            // through CheckAndUpdateSeededRelicOffers with one rarity entry per relic; without a
            // seed, they are drawn by rarity and a warning is logged.
            if (StaticGameData.seedSet)
            {
                Relics.Relic[] relics = this._relicManager.GetMultipleRelicsOffOfQueue(relicsToShow, rarity);
                List<Relics.RelicRarity> rarities = new List<Relics.RelicRarity>();
                for (int i = 0; i < relicsToShow; ++i)
                {
                    rarities.Add(rarity);
                }

                orderedRelics = this._relicManager.CheckAndUpdateSeededRelicOffers(relics, rarities.ToArray(), true);
            }
            else
            {
                Debug.LogWarning("No seeded data for relic offer.");
                orderedRelics = this._relicManager.GetMultipleRelicsOfRarity(relicsToShow, rarity);
            }
            // Icons are filled in order. Any icon beyond the number of relics has its parent
            // hidden, and if there are fewer icons than relics, the extra relics are not shown.
            int index = 0;
            foreach(RelicIcon uiRelicIcon in uiRelicIcons)
            {
                if(index < orderedRelics.Length)
                {
                    uiRelicIcon.SetRelic(orderedRelics[index]);
                    uiRelicIcon.shouldShowTooltip = false;
                }
                else
                {
                    uiRelicIcons[index].transform.parent.gameObject.SetActive(false);
                }

                index++;
            }
        }

        /// <summary>
        /// Adds the relic, then waits until the end of the frame before starting the close
        /// animation.
        /// </summary>
        private void AcceptRelic(Relics.Relic relic)
        {
            _relicManager.AddRelic(relic);
            StartCoroutine(this.WaitAndClose());
        }

        IEnumerator WaitAndClose()
        {
            yield return WaitObjectAllocator.waitForEndOfFrame;
            CloseAndMoveOn();
        }

        /// <summary>
        /// It unsubscribes first and makes the canvas non-interactable, so no further option can be
        /// chosen while it closes.
        /// </summary>
        private void CloseAndMoveOn()
        {
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
            //disable everything behind us
            _mainCanvasGroup.interactable = false;

            var disableSeq = DOTween.Sequence();

            if(_panelToScale != null)
            {
                Vector2 goalArea = _panelToScale.sizeDelta;
                goalArea.x = _minPanelWidth;
                disableSeq.Append(_panelToScale.DOSizeDelta(goalArea, 0.5f).SetUpdate(true));
            }
            
            // The fade starts 0.2 s in and lasts 0.35 s, so the sequence ends at about 0.55 s,
            // after the 0.5 s shrink; only then is SignalMoveOn called.
            disableSeq.Insert(0.2f, _mainCanvasGroup.DOFade(0.0f, 0.35f).SetUpdate(true)).onComplete += () => SignalMoveOn();
            disableSeq.Play();
            
        }

        /// <summary>
        /// Raises the event before deactivating, so listeners run while the canvas is still active;
        /// deactivating then triggers OnDisable.
        /// </summary>
        private void SignalMoveOn()
        {
            OnBattleUpgradeOver?.Invoke();
            this.gameObject.SetActive(false);
        }
    }
}
