/*
 * Tracks the player's current and maximum health during battle and turns incoming damage, self
 * damage and healing into health changes, visual feedback and run statistics. Enemy attacks,
 * external requests and relic hooks arrive through events subscribed in OnEnable and removed in
 * OnDisable. They funnel into Damage, DealUnblockableDamage or Heal. Each of those updates the
 * shared FloatVariable health values, then calls CheckForDeathAndUpdateBar or UpdateHealthBar and
 * UpdateHpStats so the UI, vignette and run stats follow. Ballwark armour and Ballusion stacks are
 * read from the sibling PlayerStatusEffectController, and relic effects are tried in a fixed order
 * at each stage of the damage pipeline.
 */
using System.Collections;
using System.Globalization;
using Battle.Enemies;
using Battle.Enemies.Polish;
using Battle.StatusEffects;
using Cruciball;
using DG.Tweening;
using Peglin.Achievements;
using Peglin.ClassSystem;
using PeglinUtils;
using ToolBox.Serialization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Battle
{
    /// <summary>
    /// The status effect controller is required because armour, dodge stacks and damage-reduction
    /// slime are all read from and written back to it.
    /// </summary>
    [RequireComponent(typeof(PlayerStatusEffectController))]
    public class PlayerHealthController : MonoBehaviour
    {
        #region Fields & Properties

        [Header("Player Stats")]
        [SerializeField] private FloatVariable _playerHealth;
        [SerializeField] private FloatVariable _maxPlayerHealth;


        [Header("Scene Obj Refs")]
        public GameObject GameOverObj;
        [SerializeField] private CruciballManager _cruciballManager;
        [SerializeField] private Relics.RelicManager _relicManager;
        [SerializeField] private GameObject _damageFloatingTextPrefab;
        /// <summary>
        /// Offset added to this transform's position as the spawn point for every floating number,
        /// before the random jitter is applied.
        /// </summary>
        [SerializeField] private Vector3 _damageFloatingTextStartPos = new Vector3(0.872f, 0.17f);
        [SerializeField] private GameObject _lootTextPrefab;
        /// <summary>
        /// Half-width of the random horizontal scatter for floating text; the same value also
        /// shifts each text down and along z by a fixed amount.
        /// </summary>
        [SerializeField] private float _floatingTextOffset = 5f;
        [SerializeField] private TMPro.TextMeshProUGUI _healthText;
        [SerializeField] private UpdateSlider _barScript;
        [SerializeField] private AudioSource _sfxSource;
        
        private Camera _camera;
        private ScreenShaker _screenShaker;
        	
        private Canvas _playerCanvas;
        private BattleController _battleController;

        private UnityEngine.Rendering.PostProcessing.Vignette _vignette;
        /// <summary>
        /// Vignette peak the pulse is currently heading toward; it only takes the value of
        /// _nextVignetteTarget at the bottom of a pulse, in Update.
        /// </summary>
        private float _currentVignetteTarget;
        /// <summary>
        /// Target computed from the latest health ratio by UpdateNextVignetteTarget, waiting to be
        /// adopted.
        /// </summary>
        private float _nextVignetteTarget;
        /// <summary>
        /// Floor of the pulse, kept _vignetteMinOffset below the next target and never below zero.
        /// </summary>
        private float _currentVignetteMin;


        [Header("ScreenShake")]
        public float screenShakeDurationMin = 0.7f;
        public float screenShakeDurationMax = 1.1f;
        public float screenShakeIntensityBase = 1f;
        public float screenShakeIntensityMax = 2.5f;
        /// <summary>
        /// Damage at which the shake ratio reaches 1; with the default of 50, a 25 damage hit gives
        /// a ratio of 0.5 before the settings multiplier.
        /// </summary>
        public float screenShakeIntensityReference = 50f;

        [Header("Damage Vignette")]
        [SerializeField] private float _vignetteMinOffset = 0.1f;
        [SerializeField] private float _vignettePulseSpeed = 0.25f;
        [SerializeField] private float _maxVignetteIntensity = 0.42f;


        [Header("Particles etc")]
        [SerializeField]
        private GameObject HealParticleAnim;
        [Tooltip("Don't show for heals less than this amount.")]
        [SerializeField]
        private float HealAnimThreshold = 2f;

        [Header("Misc Data")]
        [SerializeField] private PlayerSfx _playerSfx;
        [SerializeField] private Color _damageColor = Color.red;
        [SerializeField] private Color _neutralColor = Color.white;
        [SerializeField] private Color _healColor = Color.green;

        /// <summary>
        /// Fraction of max health restored after a battle before cruciball and relic modifiers; 0.2
        /// means 20 percent.
        /// </summary>
        private float _baseEndOfBattleHealPercent = 0.2f;

        public float CurrentHealth => _playerHealth.Value;
        public float MaxHealth => _maxPlayerHealth.Value;
        /// <summary>
        /// Ratio of current to maximum health, for example 30 of 120 gives 0.25.
        /// </summary>
        public float playerHealthPercent => _playerHealth.Value / _maxPlayerHealth.Value;
        /// <summary>
        /// Ballwark armour cached from the status effect controller; Damage re-reads it at the
        /// start of each call, so values set in between are replaced by the effect strength.
        /// </summary>
        private float _armour;
        private PlayerStatusEffectController _statusEffectController;


        private float _lastSourceOfDamage;
        /// <summary>
        /// Total damage of the latest hit, counting both health lost and armour absorbed; each new
        /// hit moves the old value into NextToLastSourceOfDamage.
        /// </summary>
        public float LastSourceOfDamage
        {
            get => _lastSourceOfDamage;
            set => _lastSourceOfDamage = value;
        }
        private float _nextToLastSourceOfDamage;
        public float NextToLastSourceOfDamage
        {
            get => _nextToLastSourceOfDamage;
            set => _nextToLastSourceOfDamage = value;
        }
        /// <summary>
        /// Accumulates damage after relic and dodge reductions but before armour, plus all
        /// unblockable damage; OnEnable resets it to zero.
        /// </summary>
        private float _totalDamageTakenThisBattle;
        public float totalDamageTakenThisBattle => _totalDamageTakenThisBattle;

        public float endOfBattleHealPercent {
            get {
                // The cruciball manager adjusts the base percent first; the relic then adds one
                // percent per card in the complete deck, so a 20 card deck adds 0.2.
                float heal = _cruciballManager.GetModifiedPostBattleHeal(_baseEndOfBattleHealPercent);
                if (_relicManager.RelicEffectActive(Relics.RelicEffect.ADDITIONAL_END_BATTLE_HEAL))
                    heal += DeckManager.completeDeck.Count * 0.01f;
                return heal;
            }
        }

        /// <summary>
        /// Caps the heal at the missing health: with max 100, current 70 and a 0.2 percent, this is
        /// min(30, 20) = 20.
        /// </summary>
        public int endOfBattleHealAmount => Mathf.Min(Mathf.RoundToInt(_maxPlayerHealth.Value - _playerHealth.Value), 
            Mathf.RoundToInt(_maxPlayerHealth.Value * endOfBattleHealPercent));

        /// <summary>
        /// Set when a reload starts while the NO_DAMAGE_ON_RELOAD relic is active and cleared by
        /// EndRelicImmunity; while set, enemy attacks may be zeroed in Damage.
        /// </summary>
        private bool _immuneFromReload;
        /// <summary>
        /// Counts deck shuffles seen by CheckForRelicOnReload so the first one is skipped; nothing
        /// shown resets it.
        /// </summary>
        private int _reloadCount = 0;

        /// <summary>
        /// Hashed once so the animator parameter is not looked up by string on every death.
        /// </summary>
        private static readonly int Dead = Animator.StringToHash("dead");

        #endregion

        #region Events

        public delegate void HealthEvent();
        /// <summary>
        /// Every static event starts with an empty handler, so invoking it with no subscribers does
        /// not throw.
        /// </summary>
        public static PlayerHealthEvent OnExternalHealRequested = (healAmount) => { };
        public static PlayerHealthEvent OnPlayerHealed = (healAmount) => { };
        public static PlayerHealthEvent OnArmourHit = (amount) => { };
        public static PlayerHealthEvent OnDodge = (amount) => { };
        public static PlayerHealthEvent OnMiss = (amount) => { };
        /// <summary>
        /// The only instance event here; it is raised by DealSelfDamage with the health the self
        /// damage is expected to cost.
        /// </summary>
        public PlayerHealthEvent OnPlayerSelfDamageHealthLost = (amount) => { };

        public delegate void PlayerHealthEvent(float healAmount);
        public static PlayerHealthEventWithSource OnExternalDamageRequested = (amount, source) => { };
        public static HealthEvent OnHealthDepleted = () => { };
        public static System.Action OnDefeat = () => { };

        public delegate void PlayerHealthEventWithSource(float amount, DamageSource source);
        #endregion

        #region Functions

        #region Core Functions

        /// <summary>
        /// Caches scene references, restores both health values to their defaults when both read
        /// zero, then subscribes every handler that OnDisable removes again.
        /// </summary>
        private void OnEnable()
        {
            if (_playerCanvas == null)
            {
                _playerCanvas = GetComponentInChildren<Canvas>();
            }
            _camera = Camera.main;
            _screenShaker = _camera.GetComponent<ScreenShaker>();
            if (_vignette == null) 
                _camera.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile.TryGetSettings(out _vignette);

            // Both values at zero are taken as never initialised; a player with zero health but
            // nonzero max is left as is.
            if (_playerHealth.Value == 0 && _maxPlayerHealth.Value == 0)
            {
                _playerHealth.Reset();
                _maxPlayerHealth.Reset();
            }

            // When already hurt, the death check also refreshes the vignette target and bar; at
            // full health the bar is only set through the health text below.
            if (_playerHealth.Value < _maxPlayerHealth.Value)
                CheckForDeathAndUpdateBar();
            
            if (this._statusEffectController == null)
                this._statusEffectController = GetComponent<PlayerStatusEffectController>();

            OnExternalDamageRequested += ExternalDamage;
            OnExternalHealRequested += ExternalHeal;
            Relics.RelicManager.OnRelicAdded += HandleRelicAdded;
            DeckManager.onDeckShuffled += CheckForRelicOnReload;
            Peg.OnPegActivated += HandlePegActivated;

            _battleController = FindObjectOfType<BattleController>();
            BattleController.OnReloadStarted += CheckForRelicOnReloadStart;
            BattleController.onRefreshPotionActivated += CheckForRelicOnRefreshPotion;
            BattleController.OnVictory += CheckForBallwarkAchievement;
            LootDropAnimation.OnLootDropAnimationFinished += ShowLootDropText;
            // Health changes tell the relic manager to refresh health-dependent relics, while max
            // health changes schedule a deferred bar refresh.
            _playerHealth.onValueChanged += PlayerHealthChanged;
            _maxPlayerHealth.onValueChanged += MaxHealthChanged;
            Enemy.OnEnemyAttack += Damage;
            _healthText.text = _playerHealth.Value + "/" + _maxPlayerHealth.Value;
            Currency.CurrencyManager.OnGoldAdded += HandleOnCoinAddedRelics;

            // Damage tracking starts over each time the component is enabled.
            _totalDamageTakenThisBattle = 0;
            UpdateHpStats();
        }
        
        /// <summary>
        /// Plays the loot sound and shows the gained amount with a localized label, in the white
        /// loot text style.
        /// </summary>
        private void ShowLootDropText(int lootXp)
        {
            _sfxSource.PlayOneShot(_playerSfx.LootRewardSfx);
            DisplayLootText($"+{lootXp} {I2.Loc.LocalizationManager.GetTranslation("Menu/battle_research_popup")}");
        }

        /// <summary>
        /// Writes rounded max and current health into the current run's stats when a run is active;
        /// called after each health change so the stats stay current.
        /// </summary>
        private void UpdateHpStats() {
            if (StaticGameData.CurrentRunStats != null) {
                StaticGameData.CurrentRunStats.maxHp = Mathf.RoundToInt(_maxPlayerHealth.Value);
                StaticGameData.CurrentRunStats.finalHp = Mathf.RoundToInt(_playerHealth.Value);
            }
        }

        /// <summary>
        /// Mirrors every subscription made in OnEnable, so static events do not keep calling a
        /// disabled controller.
        /// </summary>
        private void OnDisable()
        {
            OnExternalDamageRequested -= ExternalDamage;
            OnExternalHealRequested -= ExternalHeal;
            Relics.RelicManager.OnRelicAdded -= HandleRelicAdded;
            DeckManager.onDeckShuffled -= CheckForRelicOnReload;
            Peg.OnPegActivated -= HandlePegActivated;
            BattleController.OnReloadStarted -= CheckForRelicOnReloadStart;
            BattleController.onRefreshPotionActivated -= CheckForRelicOnRefreshPotion;
            BattleController.OnVictory -= CheckForBallwarkAchievement;
            LootDropAnimation.OnLootDropAnimationFinished -= ShowLootDropText;
            _playerHealth.onValueChanged -= PlayerHealthChanged;
            _maxPlayerHealth.onValueChanged -= MaxHealthChanged;
            Enemy.OnEnemyAttack -= Damage;
            Currency.CurrencyManager.OnGoldAdded -= HandleOnCoinAddedRelics;
        }

        /// <summary>
        /// Pulses the damage vignette with a sine wave between _currentVignetteMin and
        /// _currentVignetteTarget, scaled by the player's vignette setting.
        /// </summary>
        private void Update()
        {
            if (_vignette != null)
            {
                // Maps the sine into 0..1 using unscaled time, so the pulse keeps running when the
                // game is paused or slowed.
                float relativeIntensity = (Mathf.Sin(Time.unscaledTime * _vignettePulseSpeed) + 1) * 0.5f;
                
                // The target is swapped only near the trough, where intensity sits at the minimum,
                // so the change causes no visible jump.
                if (relativeIntensity < 0.005f && _currentVignetteTarget != _nextVignetteTarget)
                {
                    _currentVignetteTarget = _nextVignetteTarget;
                }
                else if (relativeIntensity > 0.995f)
                {
                    // The minimum is moved only near the crest, where intensity sits at the
                    // target, for the same reason.
                    _currentVignetteMin = Mathf.Max(_nextVignetteTarget - _vignetteMinOffset, 0);
                }

                float difficultyMultiplier = SettingsManager.Instance != null ? SettingsManager.VignetteLevelToIntensity(SettingsManager.Instance.VignetteIntensity) : 1;
                // Example: min 0.1, target 0.3, relative 0.5 gives 0.1 + 0.5 * 0.2 = 0.2, then
                // multiplied by the setting.
                _vignette.intensity.value = (_currentVignetteMin + relativeIntensity * (_currentVignetteTarget - _currentVignetteMin)) * difficultyMultiplier;
            }
        }

        #endregion

        #region Text & Screen Shake    

        /// <summary>
        /// Spawns a floating text under the player canvas at the start position with random
        /// horizontal jitter, tinted with the given color.
        /// </summary>
        private void DisplayFloatingText(string text, Color color)
        {
            FloatingText floatingTextComponent = Instantiate(_damageFloatingTextPrefab,
                    transform.position + _damageFloatingTextStartPos,
                    Quaternion.identity, _playerCanvas.transform).GetComponent<FloatingText>();

            floatingTextComponent.transform.position += new Vector3(Random.Range(-_floatingTextOffset, _floatingTextOffset), -_floatingTextOffset, _floatingTextOffset);
            floatingTextComponent.SetColor(color);
            floatingTextComponent.Activate(text);
        }

        /// <summary>
        /// Same spawn and jitter as DisplayFloatingText but uses the loot prefab and always white.
        /// </summary>
        private void DisplayLootText(string text)
        {
            FloatingText floatingTextComponent = Instantiate(_lootTextPrefab,
                    transform.position + _damageFloatingTextStartPos,
                    Quaternion.identity, _playerCanvas.transform).GetComponent<FloatingText>();

            floatingTextComponent.transform.position += new Vector3(Random.Range(-_floatingTextOffset, _floatingTextOffset), -_floatingTextOffset, _floatingTextOffset);
            floatingTextComponent.SetColor(Color.white);
            
            floatingTextComponent.Activate(text);
        }

        /// <summary>
        /// Skips shaking only when a shaker exists and is blocked; a missing shaker does not stop
        /// the shake.
        /// </summary>
        private void DoScreenshake(float damage)
        {
            if(_screenShaker == null || !_screenShaker.blocked)
            {
                float screenshakeMultiplier = SettingsManager.Instance != null ? SettingsManager.Instance.ScreenshakeInstensity : 1;
                float damageRatio = (damage / screenShakeIntensityReference) * screenshakeMultiplier;
                // Lerp clamps the ratio to 0..1, so duration stays between the min and max; 25
                // damage with reference 50 gives ratio 0.5 and a 0.9 second shake.
                float duration = Mathf.Lerp(screenShakeDurationMin, screenShakeDurationMax, damageRatio);
                // Strength grows linearly with the ratio and is capped at screenShakeIntensityMax;
                // the 10 is the shake vibrato.
                _camera.DOShakePosition(duration, Mathf.Min(screenShakeIntensityBase * damageRatio, screenShakeIntensityMax), 10);
            }
        }        

        /// <summary>
        /// Shows blocked damage as a neutral-colored whole number, or the localized miss text when
        /// the amount is about zero.
        /// </summary>
        private void DisplayFloatingMissText(float damage = 0)
        {
            FloatingText floatingTextComponent = Instantiate(_damageFloatingTextPrefab,
                    transform.position + _damageFloatingTextStartPos,
                    Quaternion.identity, _playerCanvas.transform).GetComponent<FloatingText>();

            floatingTextComponent.transform.position += new Vector3(Random.Range(-_floatingTextOffset, _floatingTextOffset), -_floatingTextOffset, _floatingTextOffset);
            floatingTextComponent.SetColor(_neutralColor);
            string damageText = Mathf.Approximately(damage, 0) ?
                I2.Loc.LocalizationManager.GetTranslation("miss_text") :
                ((int) damage).ToString(CultureInfo.InvariantCulture);

            floatingTextComponent.Activate(damageText);
        }
        #endregion

        #region Health

        /// <summary>
        /// Runs incoming damage through immunity relics, halving, Ballusion dodge, Ballwark armour
        /// and reduction relics in that order, then applies what remains and picks feedback from
        /// how much was blocked versus lost.
        /// </summary>
        public void Damage(float damage, bool melee = true, Enemy enemy = null, DamageSource source = DamageSource.UNSPECIFIED)
        {
            // IMMORTAL is tried first; only if it does not fire is the reload immunity relic
            // tried, and only for enemy attacks while the reload flag is set.
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.IMMORTAL) ||
                (source == DamageSource.ENEMY_ATTACK && _immuneFromReload && _relicManager.AttemptUseRelic(Relics.RelicEffect.NO_DAMAGE_ON_RELOAD)))
            {
                damage = 0;
            }
            
            // Halving floors, so 7 damage becomes 3.
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.HALVE_INCOMING_DAMAGE))
                damage = Mathf.Floor(damage / 2);

            bool dodged = false;
            // A dodge is only rolled for damage still above zero, so zeroed hits never use up
            // Ballusion.
            if (damage > 0)
            {
                dodged = CheckBallusion(source);
                if (dodged)
                {
                    if (StaticGameData.CurrentRunStats != null)
                    {
                        StaticGameData.CurrentRunStats.totalDamageNegated += Mathf.RoundToInt(damage);
                    }
                    damage = 0f;
                }

                // The enemy learns about its dodge result only when an actual dodge roll took
                // place.
                if (enemy != null)
                    enemy.lastAttackDodged = dodged;
            }

            // Recorded before armour, so damage absorbed by Ballwark still counts toward the
            // battle total.
            _totalDamageTakenThisBattle += damage;

            _armour = _statusEffectController.EffectStrength(StatusEffectType.Ballwark);
            float dmgRemainDiff = damage;
            float dmgBlockedByArmourDiff = 0;
            
            // Splits damage between armour and health; armour 5 against 8 damage blocks 5 and
            // leaves 3.
            if(_armour > 0)
            {
                if(_armour >= damage)
                {
                    dmgBlockedByArmourDiff = damage;
                    dmgRemainDiff = 0;
                }
                else
                {
                    dmgRemainDiff = damage - _armour;
                    dmgBlockedByArmourDiff = _armour;
                }
            }
            
            // REDUCE_LOST_HEALTH removes one point and the slime removes its amount; 3 remaining
            // becomes 2, then 1 with a slime reduction of 1.
            if(dmgRemainDiff > 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.REDUCE_LOST_HEALTH))
            {
                dmgRemainDiff--;
            }

            var damageReductionFromSlime = GetDamageReductionFromSlimeAmount();
            if (dmgRemainDiff > 0 && damageReductionFromSlime > 0)
            {
                dmgRemainDiff -= damageReductionFromSlime;
            }
            
            // Clamps to zero so a large slime reduction cannot turn the hit into healing.
            dmgRemainDiff = Mathf.Max(0, dmgRemainDiff);
            
            if(dmgRemainDiff > 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.PREVENT_FIRST_DAMAGE))
            {
                dmgRemainDiff = 0;
            }

            // Checked after every other reduction, so it only triggers when the final damage would
            // still be lethal.
            if(dmgRemainDiff >= _playerHealth.Value && _relicManager.AttemptUseRelic(Relics.RelicEffect.PREVENT_LETHAL_DAMAGE))
            {
                dmgRemainDiff = 0;
                // Also zeroing the blocked part leaves the armour untouched when lethal damage is
                // prevented.
                dmgBlockedByArmourDiff = 0;
                // Grants the halving relic after a prevented lethal hit, unless it is already
                // active.
                if(!_relicManager.RelicEffectActive(Relics.RelicEffect.HALVE_INCOMING_DAMAGE))
                    _relicManager.AddRelic(_relicManager.GetRelicForEffectFromAllData(Relics.RelicEffect.HALVE_INCOMING_DAMAGE));
            }

            // Spends armour on the blocked amount and writes the new Ballwark strength back to the
            // status effect controller.
            if(dmgBlockedByArmourDiff > 0)
            {
                if(dmgBlockedByArmourDiff >= _armour)
                {
                    _armour = 0;
                }
                else
                {
                    _armour = _armour - dmgBlockedByArmourDiff;
                }
                
                _statusEffectController.UpdateStatusEffect(new StatusEffect(StatusEffectType.Ballwark, Mathf.RoundToInt(_armour)));
                // BALLWARK_COUNTER is only tried when armour survives an enemy attack, and strikes
                // the attacker for the remaining armour value.
                if (_armour > 0 && enemy != null && source == DamageSource.ENEMY_ATTACK && _relicManager.AttemptUseRelic(Relics.RelicEffect.BALLWARK_COUNTER))
                {
                    enemy.Damage(_armour, false, 1);
                }
            }

            if (dmgBlockedByArmourDiff > 0 )
            {
                DisplayFloatingMissText(dmgBlockedByArmourDiff);
            }
            
            if (dmgRemainDiff > 0)
            {
                // Health loses the truncated integer part of the remaining damage.
                _playerHealth.Subtract((int)dmgRemainDiff);

                AttemptDamageReturn(dmgRemainDiff);

                DisplayFloatingText(((int)dmgRemainDiff).ToString(), _damageColor);
                DoScreenshake(dmgRemainDiff);
                ControllerVibration.DoPlayerHitVibration(dmgRemainDiff, MaxHealth);
            }
            
            if (dmgBlockedByArmourDiff > 0 && StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.totalDamageNegated += Mathf.RoundToInt(dmgBlockedByArmourDiff);
            }

            // Records the killer and final state in the run stats only when an enemy dealt the
            // killing blow.
            if (_playerHealth.Value <= 0 && enemy != null && StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.defeatedBy = enemy.name;
                StaticGameData.CurrentRunStats.finalHp = 0;
                StaticGameData.CurrentRunStats.maxHp = Mathf.RoundToInt(_maxPlayerHealth.Value);            
                StaticGameData.CurrentRunStats.endDate = System.DateTime.Now;
            }
            
            // Shifts the damage history and stores the full hit, armour-absorbed part included.
            _nextToLastSourceOfDamage = _lastSourceOfDamage;
            _lastSourceOfDamage = dmgRemainDiff + dmgBlockedByArmourDiff;

            if (enemy != null)
            {
                // Tells the attacker how much health its hit removed, zero when fully blocked or
                // dodged.
                enemy.playerHealthLostFromLastAttack = dmgRemainDiff;
            }

            // Four outcomes pick the sound: all absorbed by armour, armour broken with damage
            // through, plain hit, or nothing taken.
            if (dmgBlockedByArmourDiff > 0 && dmgRemainDiff <= 0)
            {
                _sfxSource.PlayOneShot(_playerSfx.ArmourBlockSfx);
                OnArmourHit?.Invoke(dmgBlockedByArmourDiff);
                // When fully blocked, Balance is only gained if the block used up the last armour.
                if (_armour == 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.LOSE_BALLWARK_GAIN_BALLANCE))
                {
                    _statusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Balance, 1));
                }
            }
            else if (dmgBlockedByArmourDiff > 0 && dmgRemainDiff > 0)
            {
                _sfxSource.PlayOneShot(_playerSfx.ArmourBreakSfx);
                if (_relicManager.AttemptUseRelic(Relics.RelicEffect.LOSE_BALLWARK_GAIN_BALLANCE))
                {
                    _statusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Balance, 1));
                }
            }
            else if (dmgRemainDiff > 0)
            {
                _sfxSource.PlayOneShot(_playerSfx.PlayerHitSfx);
            }
            else
            {
                // Splitting into miss and dodge for achievement conditions
                if (dodged)
                {
                    DisplayFloatingText(I2.Loc.LocalizationManager.GetTranslation("dodge_text"), _neutralColor);
                }
                else
                {
                    DisplayFloatingText(I2.Loc.LocalizationManager.GetTranslation("miss_text"), _neutralColor);
                }
                
                _sfxSource.PlayOneShot(_playerSfx.PlayerDodgeSfx);
            }
            
            // Health-loss relics and the death check only run when health was actually lost.
            if (dmgRemainDiff > 0)
            {
                if (StaticGameData.CurrentRunStats != null && enemy != null)
                {
                    StaticGameData.CurrentRunStats.AddDamageForEnemy(enemy.enemyName, dmgRemainDiff, melee);
                }

                CheckForRelicEffectsOnDamage(dmgRemainDiff, source);
                CheckForDeathAndUpdateBar();
            }

            UpdateHpStats();
        }
        
        /// <summary>
        /// Applies relics triggered by losing health: Ballusion worth twice the whole health lost,
        /// and one queued damage-reduction slime.
        /// </summary>
        private void CheckForRelicEffectsOnDamage(float lostHealth, DamageSource source)
        {     
            if(_relicManager.AttemptUseRelic(Relics.RelicEffect.GAIN_BALLUSION_FROM_ENEMY_DMG))
            {
                _statusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballusion, ((int)lostHealth) * 2));
            }

            if(_relicManager.AttemptUseRelic(Relics.RelicEffect.DAMAGE_CREATES_DAMAGE_REDUCTION_SLIME))
            {
                _statusEffectController.QueueDamageReductionSlime(1);
            }
        }

        /// <summary>
        /// Rolls a dodge against Ballusion stacks and, on success, cuts the stacks, fires dodge
        /// relics and raises OnDodge.
        /// </summary>
        private bool CheckBallusion(DamageSource source)
        {
            // can't dodge these things
            if (source == DamageSource.ORB_SELF || source == DamageSource.OTHER_SELF || source == DamageSource.RIGGED_BOMB || source == DamageSource.PEG || source == DamageSource.STATUS_EFFECT)
            {
                return false;
            }

            // Dodge chance is stacks times BALLUSION_EVASION_PER_STACK, compared against a uniform
            // random value in 0..1.
            float useBallusion = _statusEffectController.EffectStrength(StatusEffectType.Ballusion);
            bool dodged = false;
            if (Random.value < useBallusion * StatusEffectData.BALLUSION_EVASION_PER_STACK) {
                // Remaining stacks are the current count scaled by BALLUSION_REDUCTION_PERCENTAGE,
                // or by that percentage minus 0.5 when BALLUSION_DOUBLE_GAIN is active, then
                // rounded.
                int resultAmount = _relicManager.RelicEffectActive(Relics.RelicEffect.BALLUSION_DOUBLE_GAIN) ? Mathf.RoundToInt(useBallusion * (StatusEffectData.BALLUSION_REDUCTION_PERCENTAGE - 0.5f)) : Mathf.RoundToInt(useBallusion * StatusEffectData.BALLUSION_REDUCTION_PERCENTAGE);
                if (_relicManager.AttemptUseRelic(Relics.RelicEffect.SPINESSE_WHEN_DODGING))
                {
                    _statusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Finesse, 1));
                }

                // Crit pegs are only created outside the navigation state.
                if (BattleController.CurrentBattleState != BattleController.BattleState.NAVIGATION && _relicManager.AttemptUseRelic(Relics.RelicEffect.BALLUSION_DODGE_CREATE_CRIT))
                {
                    _statusEffectController.CreateTemporaryCritPegs(2);
                }

                _statusEffectController.UpdateStatusEffect(new StatusEffect(StatusEffectType.Ballusion, resultAmount));
                dodged = true;
                OnDodge?.Invoke(0);
            }
            return dodged;
        }

        /// <summary>
        /// Returns zero when no BattleController was found in OnEnable, so Damage then applies no
        /// slime reduction.
        /// </summary>
        private float GetDamageReductionFromSlimeAmount()
        {
            if (_battleController != null)
            {
                return _battleController.GetDamageReductionFromSlimeAmount();
            }

            return 0f;
        }

        /// <summary>
        /// Routes self damage either through the full Damage pipeline or straight to health, then
        /// raises OnPlayerSelfDamageHealthLost and tries self-damage relics.
        /// </summary>
        public void DealSelfDamage(float damage, bool blockable = true, DamageSource source = DamageSource.UNSPECIFIED)
        {
            if (source == DamageSource.ORB_SELF && _relicManager.AttemptUseRelic(Relics.RelicEffect.REDUCE_ORB_SELF_DAMAGE))
                damage = Mathf.Floor(damage * 0.5f);

            // Damage and DealUnblockableDamage add the self damage to the battle total.
            if (blockable)
            {
                // Health lost is estimated from the cached armour before Damage runs.
                float damageDone = damage - _armour;
                Damage(damage, true, null, source);
                if (damageDone > 0)
                {
                    OnPlayerSelfDamageHealthLost?.Invoke(damageDone);

                    AttemptDamageReturn(damageDone);
                    if (_relicManager.AttemptUseRelic(Relics.RelicEffect.LOSE_HP_GAIN_BALLWARK))
                    {
                        _statusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, Mathf.RoundToInt(damageDone * 2)));
                    }
                }
            }
            else
            {
                // For unblockable self damage only IMMORTAL is checked, and when it fires no event
                // or relic follows.
                if (_relicManager.AttemptUseRelic(Relics.RelicEffect.IMMORTAL))
                {
                    return;
                }
                
                DealUnblockableDamage(damage, true);
                OnPlayerSelfDamageHealthLost?.Invoke(damage);

                if (_relicManager.AttemptUseRelic(Relics.RelicEffect.LOSE_HP_GAIN_BALLWARK))
                {
                    // LOSE_HP_GAIN_BALLWARK grants armour worth twice the damage, rounded.
                    _statusEffectController.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, Mathf.RoundToInt(damage * 2)));
                }
            }
        }

        /// <summary>
        /// Adds the same amount to both max and current health, so a gain also heals and a loss
        /// also hurts.
        /// </summary>
        public void AdjustMaxHealth(float amount)
        {
            // INCREASE_MAX_HP_GAIN adds one point only to positive changes.
            if (amount > 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.INCREASE_MAX_HP_GAIN))
            {
                amount++;
            }

            _maxPlayerHealth.Add(amount);    
            _playerHealth.Add(amount);

            if (amount > HealAnimThreshold)
                HealParticleAnim.SetActive(true);
        }

        /// <summary>
        /// Damage is only returned while the player is still alive; the amount sent to all enemies
        /// is scaled by DAMAGE_RETURN_MODIFIER.
        /// </summary>
        private void AttemptDamageReturn(float damage)
        {
            if(_playerHealth.Value > 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.DAMAGE_RETURN))
            {
                Enemy.OnAllEnemiesDamaged?.Invoke(damage * Relics.RelicManager.DAMAGE_RETURN_MODIFIER);
            }
        }

        /// <summary>
        /// Subtracts damage from health with no relic, dodge or armour checks; zero or negative
        /// damage only shows miss feedback.
        /// </summary>
        public void DealUnblockableDamage(float damage, bool displayFloatingDamageText = true, bool instakill = false)
        {
            if (damage > 0)
            {
                _totalDamageTakenThisBattle += damage;
                _playerHealth.Subtract(damage);
                // Instakill damage skips damage return.
                if (!instakill)
                {
                    AttemptDamageReturn(damage);
                }

                if (displayFloatingDamageText)
                {
                    DisplayFloatingText(((int)damage).ToString(), _damageColor);
                    DoScreenshake(damage);
                    ControllerVibration.DoPlayerHitVibration(damage, MaxHealth);
                    _sfxSource.PlayOneShot(_playerSfx.PlayerHitSfx);
                }
                _nextToLastSourceOfDamage = _lastSourceOfDamage;
                _lastSourceOfDamage = damage;

            }
            else
            {
                // A zero amount shows the localized miss text; a negative amount shows as its
                // integer value.
                DisplayFloatingMissText(damage);
                _sfxSource.PlayOneShot(_playerSfx.PlayerDodgeSfx);
            }

            CheckForDeathAndUpdateBar();
            UpdateHpStats();
        }

        /// <summary>
        /// On zero or less health, runs the defeat sequence; otherwise refreshes the vignette
        /// target when hurt and then the health bar.
        /// </summary>
        public void CheckForDeathAndUpdateBar()
        {
            if (_playerHealth.Value <= 0)
            {
                _barScript.UpdateSize(0);
                GameOverObj.SetActive(true);

                // Resets the stored boss streak only when the run died before reaching the boss.
                if (!StaticGameData.hasReachedBoss)
                {
                    PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 0);
                }
                
                _healthText.text = _playerHealth.Value + "/" + _maxPlayerHealth.Value;

                GetComponent<Animator>().SetBool(Dead, true);

                UpdateHpStats();
                // Asks for the save to be deleted on death, then raises OnHealthDepleted for
                // listeners.
                SaveManager.RequestDelete();
                OnHealthDepleted();
            }
            else
            {
                if (_playerHealth.Value < _maxPlayerHealth.Value)
                {
                    UpdateNextVignetteTarget();
                }
                UpdateHealthBar();
            }
        }

        #endregion

        #region Armour

        /// <summary>
        /// Ignores amounts below one and caps the stored armour at 999.
        /// </summary>
        public void AddArmour(float armour)
        {
            if (armour < 1)
                return;
            _armour = Mathf.Min(_armour + armour, 999f);
        }
        #endregion

        #region UI Handling

        /// <summary>
        /// Vignette starts once health falls below 90 percent: at 30 of 100 health, 0.9 - 0.3 = 0.6
        /// gives a target of 0.6 * _maxVignetteIntensity.
        /// </summary>
        private void UpdateNextVignetteTarget()
        {
            var intensity = Mathf.Max(0,0.9f - _playerHealth.Value / _maxPlayerHealth.Value);
            _nextVignetteTarget = Mathf.Lerp(0f, _maxVignetteIntensity, intensity);
        }

        private void PlayerHealthChanged(float oldVal, float newVal)
        {
            _relicManager.UpdateHealthDependentRelics();
        }

        private void MaxHealthChanged(float oldVal, float newVal)
        {
            // The bar update waits for the end of the frame, so a change to current health made
            // after the max change in the same frame, as in AdjustMaxHealth, is shown too.
            StartCoroutine(WaitAndUpdateHealthBar());
        }

        private IEnumerator WaitAndUpdateHealthBar()
        {
            yield return WaitObjectAllocator.waitForEndOfFrame;
            UpdateHealthBar();
        }

        /// <summary>
        /// Sets the bar fill to the current-to-max ratio and writes the raw values as
        /// "current/max".
        /// </summary>
        private void UpdateHealthBar()
        {
            _barScript.UpdateSize(_playerHealth.Value / _maxPlayerHealth.Value);
            _healthText.text = _playerHealth.Value + "/" + _maxPlayerHealth.Value;
        }

        #endregion

        #region Healing

        public void HealEndOfBattleAmount()
        {
            Heal(endOfBattleHealAmount);
        }

        /// <summary>
        /// Heals only the missing amount, and only when health is below max.
        /// </summary>
        public void HealToFull()
        {
            if (_maxPlayerHealth.Value > _playerHealth.Value)
            {
                Heal(_maxPlayerHealth.Value - _playerHealth.Value);
            }
        }

        /// <summary>
        /// Entry point for OnExternalDamageRequested; passes damage with melee false and no enemy
        /// through the normal pipeline.
        /// </summary>
        public void ExternalDamage(float amount, DamageSource source)
        {
            Damage(amount, false, null, source);
        }

        public void ExternalHeal(float amount)
        {
            Heal(amount);
        }

        /// <summary>
        /// Returns the amount healed
        /// </summary>
        public float Heal(float amount)
        {
            // Raised with the requested amount before any clamping, so it fires even when nothing
            // ends up healed.
            OnPlayerHealed?.Invoke(amount);
            // clamp the amount healed to the difference between max health and current health
            // the amount of healing returned is the amount healed by this method, not accounting for excess.
            float healingDiff = Mathf.Min(amount, _maxPlayerHealth.Value - _playerHealth.Value);

            // player cannot be healed if already at max health or is dead
            if (healingDiff <= 0 || _playerHealth.Value <= 0)
            {
                return 0f;
            }
            if (amount > HealAnimThreshold)
                HealParticleAnim.SetActive(true);

            FloatingText floatingTextComponent = Instantiate(_damageFloatingTextPrefab, transform.position + _damageFloatingTextStartPos, Quaternion.identity, _playerCanvas.transform).GetComponent<FloatingText>();
            floatingTextComponent.transform.position += new Vector3(Random.Range(-_floatingTextOffset, _floatingTextOffset), -_floatingTextOffset, _floatingTextOffset);

            floatingTextComponent.SetColor(_healColor);
            floatingTextComponent.Activate(((int)healingDiff).ToString());

            _playerHealth.Add(healingDiff);

            UpdateNextVignetteTarget();
            UpdateHealthBar();
            UpdateHpStats();
            return healingDiff;
        }

        #endregion

        #region Relic Stuff

        /// <summary>
        /// Heal(0) always returns after raising OnPlayerHealed with 0, since the clamped amount can
        /// never be positive.
        /// </summary>
        private void HandleRelicAdded(Relics.Relic relic)
        {
            if (relic.effect == Relics.RelicEffect.MAX_HEALTH_SMALL || 
                relic.effect == Relics.RelicEffect.MAX_HEALTH_MEDIUM ||
                relic.effect == Relics.RelicEffect.MAX_HEALTH_LARGE)
                Heal(0);
        }

        private void CheckForRelicOnReload(int deckSize)
        {
            // Heals 6 on every shuffle after the first one this component sees.
            if (_reloadCount > 0 && _relicManager.AttemptUseRelic(Relics.RelicEffect.HEAL_ON_RELOAD))
                Heal(6f);
            _reloadCount++;
        }

        /// <summary>
        /// Marks reload immunity only while the relic is active; it stays until EndRelicImmunity is
        /// called.
        /// </summary>
        private void CheckForRelicOnReloadStart()
        {
            if (_relicManager.RelicEffectActive(Relics.RelicEffect.NO_DAMAGE_ON_RELOAD))
                _immuneFromReload = true;
        }

        public void EndRelicImmunity()
        {
            _immuneFromReload = false;
        }

        /// <summary>
        /// Each activated peg can heal 1 and, with the skull wand relic, also deals blockable self
        /// damage from OTHER_SELF, which cannot be dodged.
        /// </summary>
        private void HandlePegActivated(Peg.PegType pegType, Peg peg)
        {
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.HEAL_ON_PEG_HITS))
            {
                Heal(1f);
            }
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG))
            {
                DealSelfDamage(Relics.RelicManager.SKULL_WAND_SELF_DMG, true, DamageSource.OTHER_SELF);
            }
        }

        /// <summary>
        /// Passes only the gold just added, not the previous total, to the coin healing relic.
        /// </summary>
        private void HandleOnCoinAddedRelics(int originalAmount, int amountAdded, bool silent)
        {
            _relicManager.DoCoinsProvideHealingRelicsEffect(amountAdded);
        }

        private void CheckForRelicOnRefreshPotion()
        {
            if(_relicManager.AttemptUseRelic(Relics.RelicEffect.HEAL_ON_REFRESH_POTION))
            {
                Heal(_relicManager.REFRESH_POTION_HEAL_AMOUNT);
            }
        }

        #endregion

        #region Armour/SelfHarm Preview

        public void ShowSelfDamagePreview(float selfDamage)
        {
            // The third argument flags the preview as lethal when the self damage would reach
            // current health.
            _barScript.ShowSelfDamagePreview(selfDamage, MaxHealth, selfDamage >= CurrentHealth);
        }

        public void HideSelfDamagePreview()
        {
            _barScript.HideSelfDamagePreview();
        }

        #endregion

        #region Achievements/unlocks

        /// <summary>
        /// On victory, unlocks the end-of-battle shield achievement and queues the Balladin class
        /// unlock when at least 100 armour remains and the achievement is still locked.
        /// </summary>
        private void CheckForBallwarkAchievement()
        {
            if (_armour >= 100 &&
                !AchievementData.Achievements[AchievementData.AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE].Unlocked &&
                AchievementManager.AchievementsOn)
            {
                AchievementManager.Instance.UnlockAchievement(
                    AchievementData.Achievements[AchievementData.AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE]);
                Saving.PersistentPlayerData.Instance.QueuedClassUnlocks.Add(Class.Balladin);
            }
        }
        

        #endregion

        #endregion

        /// <summary>
        /// Labels where damage came from; CheckBallusion refuses dodges for ORB_SELF, OTHER_SELF,
        /// RIGGED_BOMB, PEG and STATUS_EFFECT, and Damage limits reload immunity and
        /// BALLWARK_COUNTER to ENEMY_ATTACK.
        /// </summary>
        public enum DamageSource
        {
            UNSPECIFIED,
            ORB_SELF,
            OTHER_SELF,
            ENEMY_ATTACK,
            RIGGED_BOMB,
            PEG,
            STATUS_EFFECT
        }

        /// <summary>
        /// Run-scoped save record holding current and max health, stored under the KEY name.
        /// </summary>
        public class PlayerStatsSaveData : SaveObjectData
        {
            [SerializeField] private float _playerHealth;
            [SerializeField] private float _playerMaxHealth;
            public static readonly string KEY = "PlayerHealthController";
            public override string Name => KEY;
            
            public float PlayerHealth
            {
                get => _playerHealth;
                protected set => _playerHealth = value;
            }
            
            public float PlayerMaxHealth
            {
                get => _playerMaxHealth;
                protected set => _playerMaxHealth = value;
            }
            /// <summary>
            /// Passes true and the RUN save type to the base save object, then stores both health
            /// values through their protected setters.
            /// </summary>
            public PlayerStatsSaveData(float playerHealth, float playerMaxHealth) : base(
                true,
                DataSerializer.SaveType.RUN)
            {
                PlayerHealth = playerHealth;
                PlayerMaxHealth = playerMaxHealth;
            }
        }

    }


}
