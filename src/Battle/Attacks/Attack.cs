/*
 * Holds one orb's data and damage math: its base regular and crit damage per peg, its localized
 * name and bulleted description, its level and upgrade info, and the per-copy instance id used to
 * find it in the deck. GetModifiedDamagePerPeg adds offsets from relics, status effects, attached
 * modifier components and earlier orbs to the base values. GetDamage turns that per-peg value and
 * the shot's peg weights into one total, and AttackManager records that total after each shot.
 * GetDamage and GetStatusEffects read the relic manager stored by Initialize or SoftInit, so one
 * of those must run before them. Subclasses override Fire to deliver the hit.
 */
using System;
using System.Collections.Generic;
using Battle.Attacks.DamageModifiers;
using Battle.Enemies;
using Battle.Pachinko.BallBehaviours;
using Battle.StatusEffects;
using Cruciball;
using I2.Loc;
using NaughtyAttributes;
using Relics;
using UnityEngine;
using UnityEngine.Serialization;

namespace Battle.Attacks
{
	public class Attack : MonoBehaviour
	{
		public delegate void AttackHit(Enemy enemy, float damage);

		public delegate void AttackStart(float force);

		public delegate void AttackWhiff();

		public static string LOCKED_ORB_DESC_BASE_KEY = "Menu/locked_orb_description";

		/// <summary>
		/// The base Fire invokes OnAttackWhiff directly without a null check, so it needs a
		/// subscriber before that call.
		/// </summary>
		public AttackHit OnAttackHit;
		public AttackWhiff OnAttackWhiff;
		public AttackStart OnAttackStart;
		public TargetingType targetingType;
		/// <summary>
		/// A non-null NextLevelPrefab is one of the two conditions that make HasUpgrade true.
		/// </summary>
		public GameObject NextLevelPrefab;
		public GameObject PreviousLevelPrefab;

		[Tooltip("Alternate locstring to use for 'damage' field - 'healing', for example.")]
		public string AttackLabelOverride = "";

		[Header("Attack Attributes")]
		public string locNameString;

		public string[] locDescStrings;

		[ReadOnly]
		public string locName;

		[TextArea]
		[Tooltip("Readonly, this is populated from the loc text onValidate")]
		public string locDescription;

		public string PeglinAttackAnimationTrigger = "attack";

		[Tooltip("Remove from the deck for the rest of battle after firing.")]
		public bool ExhaustOnFire;

		[Tooltip("Remove from the deck permanently after firing.")]
		public bool DestroyOnFire;

		/// <summary>
		/// Levels of zero or below produce no level text in LevelAsRomanNumeral, GetNameWithLevel
		/// or PostBattleAddLevelCostMod.
		/// </summary>
		public int Level = -1;

		/// <summary>
		/// DamagePerPeg and CritDamagePerPeg are the base values before any offset, and
		/// GetDamageModMultiplier divides by them.
		/// </summary>
		public float DamagePerPeg = 5f;

		public float CritDamagePerPeg = 8f;

		[HideInInspector]
		public PachinkoBall IsSummonedBy;

		protected Vector2 _playerPosition;

		protected AttackManager _attackManager;

		protected CruciballManager _cruciballManager;

		protected DeckManager _deckManager;

		protected PlayerStatusEffectController _playerStatusEffectController;

		protected PlayerHealthController _playerHealthController;

		protected RelicManager _relicManager;

		/// <summary>
		/// When true, GetNameWithLevel returns the bare name.
		/// </summary>
		protected bool _hideOrbLevel;

		/// <summary>
		/// These offsets are built up by AddPreviousOrbDamageModifier, cleared by
		/// ResetPreviousOrbDamageModifier and copied by CopyValuesFromDeckAttack. They are the
		/// first terms added in GetModifiedDamagePerPeg.
		/// </summary>
		private float _previousOrbRegularDamageMod;

		private float _previousOrbCritDamageMod;

		[FormerlySerializedAs("id")]
		[HideInInspector]
		public string instanceID;

		[ReadOnly]
		[SerializeField]
		private int _attackId;

		/// <summary>
		/// Count of crit pegs captured by UpdateBoardDetails and used by the HEDGE_BETS and
		/// ALL_IN_RELIC offsets.
		/// </summary>
		private int _critPegsOnBoardAtShotStart;

		/// <summary>
		/// Rolled by SetRandomRolledDamage and only applied while RANDOMLY_ROLL_DAMAGE is active in
		/// battle.
		/// </summary>
		private int _randomDmgMod;

		private int _randomCritMod;

		/// <summary>
		/// When set, GetModifiedDamagePerPeg adds 1 to regular and 2 to crit damage.
		/// </summary>
		private bool applyUniqueBuff;

		public bool HasUpgrade
		{
			get
			{
				if (NextLevelPrefab != null)
				{
					return true;
				}
				if (GetComponent<UnlimitedUpgrades>() != null)
				{
					return true;
				}
				return false;
			}
		}

		[Button]
		protected virtual void CalcLoc()
		{
			ClearBattleParameters();
			locName = Name;
			if (locDescription != null)
			{
				locDescription = Description;
			}
		}

		public string Name => LocalizationManager.GetTranslation("Orbs/" + locNameString + "_name");

		public string LockedName => LocalizationManager.GetTranslation("Orbs/" + locNameString + "_desc_locked");

		/// <summary>
		/// Each non-null key becomes one bulleted, indented line, and null entries are skipped.
		/// This orb's game object is passed as the parameter source for the translation.
		/// </summary>
		public virtual string Description
		{
			get
			{
				string description = "";
				for (int i = 0; i < locDescStrings.Length; i++)
				{
					string locDescString = locDescStrings[i];
					if (locDescString != null)
					{
						description = description + "<sprite name=\"BULLET\"><indent=8%>" + LocalizationManager.GetTranslation("Orbs/" + locDescString, fixForRTL: true, 0, allowLocalizedParameters: true, applyParameters: true, base.gameObject) + "</indent>\n";
					}
				}
				return description;
			}
		}

		/// <summary>
		/// Builds the same format as Description but with English text, and it does not skip null
		/// keys.
		/// </summary>
		public string EnglishDescription
		{
			get
			{
				string description = "";
				for (int i = 0; i < locDescStrings.Length; i++)
				{
					string locDescString = locDescStrings[i];
					description = description + "<sprite name=\"BULLET\"><indent=8%>" + LocalizationManager.GetTranslation("Orbs/" + locDescString, fixForRTL: true, 0, allowLocalizedParameters: true, applyParameters: true, base.gameObject, "English") + "</indent>\n";
				}
				return description;
			}
		}

		/// <summary>
		/// For example, Level 2 with timesUpgraded 3 gives 5. Without UnlimitedUpgrades the result
		/// is just Level.
		/// </summary>
		public int FullLevel
		{
			get
			{
				UnlimitedUpgrades unlimitedUpgrades = GetComponent<UnlimitedUpgrades>();
				if (unlimitedUpgrades == null)
				{
					return Level;
				}
				return Level + unlimitedUpgrades.timesUpgraded;
			}
		}

		/// <summary>
		/// Repeats "I" once per level, so 3 gives "III" and 4 gives "IIII".
		/// </summary>
		public string LevelAsRomanNumeral
		{
			get
			{
				if (Level <= 0)
				{
					return "";
				}
				string text = "";
				for (int i = 0; i < Level; i++)
				{
					text += "I";
				}
				return text;
			}
		}

		/// <summary>
		/// For example, Level 3 gives (3 - 1) * 10 = 20, and levels of 1 or below give 0.
		/// </summary>
		public int PostBattleAddLevelCostMod
		{
			get
			{
				if (Level <= 1)
				{
					return 0;
				}
				return (Level - 1) * 10;
			}
		}

		/// <summary>
		/// Two names count as stone, and both get the stone-only relic and cruciball offsets in
		/// GetModifiedDamagePerPeg.
		/// </summary>
		public bool IsStone => locNameString == "stone" || locNameString == "oreb";

		public bool IsBoulder => locNameString == "boulder";

		public bool IsOrbelisk => locNameString == "orbelisk";

		/// <summary>
		/// This is a substring match, so any name that contains the text counts.
		/// </summary>
		public bool IsEgg => locNameString.Contains("egg");

		public int attackId => _attackId;

		public int randomDmgMod => _randomDmgMod;

		public int randomCritMod => _randomCritMod;

		private void OnEnable()
		{
		}

		/// <summary>
		/// Stores the battle references, captures the crit-peg count, then runs SoftInit with forUI
		/// false.
		/// </summary>
		public virtual void Initialize(Vector2 playerPosition, AttackManager attackManager, RelicManager relicManager, DeckManager deckManager, CruciballManager cruciballManager, PlayerHealthController healthController, PlayerStatusEffectController statusController)
		{
			_playerPosition = playerPosition;
			_attackManager = attackManager;
			_playerStatusEffectController = statusController;
			_playerHealthController = healthController;
			UpdateBoardDetails();
			SoftInit(deckManager, relicManager, cruciballManager, forUI: false);
		}

		public void UpdateBoardDetails()
		{
			if (_attackManager != null && _attackManager.pegManager != null)
			{
				_critPegsOnBoardAtShotStart = _attackManager.pegManager.CountSpecialPegsOnBoard(Peg.PegType.CRIT);
			}
		}

		/// <summary>
		/// The GUID keeps two copies with the same name and level distinct.
		/// </summary>
		public void SetInstanceId()
		{
			instanceID = locNameString + Level.ToString() + Guid.NewGuid();
		}

		/// <summary>
		/// Sharing the id makes this object match the original wherever lookups go by instanceID.
		/// </summary>
		public void CloneInstanceId(Attack original)
		{
			instanceID = original.instanceID;
		}

		/// <summary>
		/// Random.Range with int arguments excludes its upper bound, so the id lies in 0 to
		/// int.MaxValue - 1. An id that is already set is kept and an error is logged.
		/// </summary>
		[Button]
		public void GenerateId()
		{
			if (_attackId != 0)
			{
				Debug.LogError("Trying to generate an id when it already exists");
			}
			else
			{
				_attackId = UnityEngine.Random.Range(0, int.MaxValue);
			}
		}

		/// <summary>
		/// The unique flag is recomputed only while UNIQUE_ORBS_BUFF is active; otherwise its
		/// earlier value stays.
		/// </summary>
		public virtual void SoftInit(DeckManager deckManager, RelicManager relicManager, CruciballManager cruciballManager, bool forUI = true)
		{
			_cruciballManager = cruciballManager;
			_deckManager = deckManager;
			_relicManager = relicManager;
			if (_relicManager != null && _relicManager.RelicEffectActive(RelicEffect.UNIQUE_ORBS_BUFF))
			{
				applyUniqueBuff = _deckManager.IsAttackUnique(this, "", forUI);
			}
		}

		public void CheckUniqueBuff(string idToIgnore)
		{
			if (_relicManager != null && _relicManager.RelicEffectActive(RelicEffect.UNIQUE_ORBS_BUFF))
			{
				applyUniqueBuff = _deckManager.IsAttackUnique(this, idToIgnore);
			}
		}

		/// <summary>
		/// Asks whether the original is unique while leaving out the original's own id, and stores
		/// the answer on this object.
		/// </summary>
		public void ApplyUniqueBuffToUpgrades(Attack original)
		{
			if (_relicManager != null && _relicManager.RelicEffectActive(RelicEffect.UNIQUE_ORBS_BUFF))
			{
				applyUniqueBuff = _deckManager.IsAttackUnique(original, original.instanceID);
			}
		}

		/// <summary>
		/// The base version does no damage; it logs an error and reports a whiff.
		/// </summary>
		public virtual void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int bonus, int critCount = 0)
		{
			Debug.LogError("Attack::Fire(): Called base class method instead of final implementation");
			OnAttackWhiff.Invoke();
		}

		/// <summary>
		/// AttackDamageModifiableRules can return the unmodified base value for the requested path.
		/// Otherwise the offsets are summed in a fixed order: relic offsets, status effects scaled
		/// by boosters, component modifiers, and then an optional transfer between regular and
		/// crit. After that the values are clamped, and crit stacking is applied last. A critCount
		/// above zero selects the crit result.
		/// </summary>
		public virtual float GetModifiedDamagePerPeg(int critCount = 0)
		{
			AttackDamageModifiableRules modifiableRules = GetComponent<AttackDamageModifiableRules>();
			if (modifiableRules != null)
			{
				if (critCount > 0 && modifiableRules.critDamageNonMod)
				{
					return CritDamagePerPeg;
				}
				if (critCount <= 0 && modifiableRules.baseDamageNonMod)
				{
					return DamagePerPeg;
				}
			}
			// regularDamageMod collects the regular-damage offset and critDamageMod the crit
			// offset. Both start from whatever earlier orbs added this turn.
			float regularDamageMod = 0f;
			float critDamageMod = 0f;
			regularDamageMod += _previousOrbRegularDamageMod;
			critDamageMod += _previousOrbCritDamageMod;
			if (_relicManager != null)
			{
				if (_relicManager.RelicEffectActive(RelicEffect.INCREASE_STRENGTH_SMALL))
				{
					regularDamageMod += 1f;
					critDamageMod += 1f;
				}
				if (_relicManager.RelicEffectActive(RelicEffect.CONFUSION_RELIC) && _playerStatusEffectController != null && _playerStatusEffectController.HasNegativeStatusEffect())
				{
					regularDamageMod += 2f;
					critDamageMod += 4f;
				}
				if (_relicManager.RelicEffectActive(RelicEffect.NO_DISCARD))
				{
					regularDamageMod += 2f;
					critDamageMod += 2f;
				}
				if (_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER))
				{
					regularDamageMod += 2f;
					critDamageMod += 4f;
				}
				if (_relicManager.RelicEffectActive(RelicEffect.MATRYOSHKA))
				{
					regularDamageMod -= 2f;
					critDamageMod -= 2f;
				}
				if (_relicManager.RelicEffectActive(RelicEffect.NON_CRIT_BONUS_DMG))
				{
					regularDamageMod += 1f;
				}
				if (_relicManager.RelicEffectActive(RelicEffect.CRIT_BONUS_DMG))
				{
					critDamageMod += 1f;
				}
				// The cruciball check is nested inside the relic-manager null check, so stone
				// penalties only apply when a relic manager is set.
				if (IsStone)
				{
					if (_relicManager.RelicEffectActive(RelicEffect.BASIC_STONE_BONUS_DAMAGE))
					{
						regularDamageMod += 1f;
						critDamageMod += 2f;
					}
					if (_cruciballManager.WeakStones())
					{
						regularDamageMod += 0f;
						critDamageMod += -1f;
					}
				}
				if (_relicManager.RelicEffectActive(RelicEffect.ALL_ORBS_BUFF))
				{
					regularDamageMod -= RelicManager.ALL_ORBS_BUFF_DMG_REDUCTION;
					critDamageMod -= RelicManager.ALL_ORBS_BUFF_CRIT_REDUCTION;
				}
				if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_CRIT))
				{
					regularDamageMod += 2f;
				}
				// For example, 3 crit pegs at shot start add 6 to regular damage.
				if (_relicManager.RelicEffectActive(RelicEffect.HEDGE_BETS) && _attackManager != null)
				{
					regularDamageMod += _critPegsOnBoardAtShotStart * 2;
				}
				if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_REFRESH))
				{
					critDamageMod += 4f;
				}
				// For example, with 3 crit pegs, regular damage drops by 3 and crit damage rises
				// by 3.
				if (_relicManager.RelicEffectActive(RelicEffect.ALL_IN_RELIC) && _attackManager != null)
				{
					regularDamageMod -= _critPegsOnBoardAtShotStart;
					critDamageMod += _critPegsOnBoardAtShotStart;
				}
				// Finds this orb's index by instanceID (0 if it is absent), then counts the
				// entries that follow with the same name, stopping at the first different name.
				// For example, [self, stone, stone, bomb, stone] gives 2, which adds 2 to regular
				// and 4 to crit damage.
				if (_relicManager.RelicEffectActive(RelicEffect.ADJACENCY_BONUS) && BattleController.BattleActive)
				{
					int adjacentCopies = 0;
					GameObject[] shuffledDeck = _deckManager.shuffledDeck.ToArray();
					int ownIndex = 0;
					for (int i = 0; i < shuffledDeck.Length; i++)
					{
						if (shuffledDeck[i].GetComponent<Attack>().instanceID == instanceID)
						{
							ownIndex = i;
							break;
						}
					}
					for (int j = ownIndex; j < shuffledDeck.Length; j++)
					{
						Attack deckAttack = shuffledDeck[j].GetComponent<Attack>();
						if (deckAttack.instanceID != instanceID)
						{
							if (deckAttack.locNameString != locNameString)
							{
								break;
							}
							adjacentCopies++;
						}
					}
					regularDamageMod += adjacentCopies;
					critDamageMod += adjacentCopies * 2;
				}
				if (_relicManager.RelicEffectActive(RelicEffect.RANDOMLY_ROLL_DAMAGE) && BattleController.BattleActive)
				{
					regularDamageMod += _randomDmgMod;
					critDamageMod += _randomCritMod;
				}
				if (applyUniqueBuff)
				{
					regularDamageMod += 1f;
					critDamageMod += 2f;
				}
			}
			if (_playerStatusEffectController != null)
			{
				// If several boosters target one status, the last one wins. Balance adds to both
				// paths. For example, Strength 2 with a 1.5 booster adds 3 to regular damage.
				StatusEffectDamageBooster[] boosters = GetComponents<StatusEffectDamageBooster>();
				float strengthMultiplier = 1f;
				float finesseMultiplier = 1f;
				float balanceMultiplier = 1f;
				if (boosters != null && boosters.Length != 0)
				{
					foreach (StatusEffectDamageBooster statusEffectDamageBooster in boosters)
					{
						switch (statusEffectDamageBooster.typeToBoost)
						{
						case StatusEffectType.Strength:
							strengthMultiplier = statusEffectDamageBooster.multiplier;
							break;
						case StatusEffectType.Finesse:
							finesseMultiplier = statusEffectDamageBooster.multiplier;
							break;
						case StatusEffectType.Balance:
							balanceMultiplier = statusEffectDamageBooster.multiplier;
							break;
						}
					}
				}
				regularDamageMod += _playerStatusEffectController.EffectStrength(StatusEffectType.Strength) * strengthMultiplier;
				critDamageMod += _playerStatusEffectController.EffectStrength(StatusEffectType.Finesse) * finesseMultiplier;
				float balance = _playerStatusEffectController.EffectStrength(StatusEffectType.Balance) * balanceMultiplier;
				regularDamageMod += balance;
				critDamageMod += balance;
			}
			if (base.gameObject != null)
			{
				// Each modifier is queried twice; the extra trailing 1 asks for its crit offset.
				AttackBaseDamageModifier[] damageModifiers = GetComponents<AttackBaseDamageModifier>();
				if (damageModifiers != null && damageModifiers.Length != 0)
				{
					foreach (AttackBaseDamageModifier attackBaseDamageModifier in damageModifiers)
					{
						regularDamageMod += attackBaseDamageModifier.GetDamageMod(_deckManager, _relicManager, _playerHealthController, _playerStatusEffectController);
						critDamageMod += attackBaseDamageModifier.GetDamageMod(_deckManager, _relicManager, _playerHealthController, _playerStatusEffectController, 1);
					}
				}
			}
			if (modifiableRules != null)
			{
				// The crit offset is saved before the transfer so that regular damage moved into
				// crit does not come back. For example, regular +2 and crit +3 with both flags set
				// give crit 5 and regular 5. Only positive offsets transfer.
				float critDamageModBeforeTransfer = critDamageMod;
				if (modifiableRules.regularBoostAppliesToCrit && regularDamageMod > 0f)
				{
					critDamageMod += regularDamageMod;
				}
				if (modifiableRules.critBoostAppliesToRegular && critDamageModBeforeTransfer > 0f)
				{
					regularDamageMod += critDamageModBeforeTransfer;
				}
			}
			// Regular damage is kept between 0 and 999. Crit damage has a floor of 0 and is capped
			// at 999 after stacking.
			float regularDamage = Mathf.Clamp(DamagePerPeg + regularDamageMod, 0f, 999f);
			if (critCount > 0)
			{
				float critDamage = Mathf.Max(CritDamagePerPeg + critDamageMod, 0f);
				if (critCount > 1 && _relicManager != null && _relicManager.RelicEffectActive(RelicEffect.CRITS_STACK))
				{
					// For example, crit 10, regular 5 and critCount 3 give 10 + (10 - 5) * 2 = 20.
					critDamage += Mathf.Max((critDamage - regularDamage) * (critCount - 1), 0f);
				}
				return Mathf.Min(critDamage, 999f);
			}
			return regularDamage;
		}

		/// <summary>
		/// Carries the deck copy's rolled and carried-over offsets so this instance computes the
		/// same damage.
		/// </summary>
		public void CopyValuesFromDeckAttack(Attack attack)
		{
			_randomDmgMod = attack.randomDmgMod;
			_randomCritMod = attack.randomCritMod;
			_previousOrbRegularDamageMod = attack._previousOrbRegularDamageMod;
			_previousOrbCritDamageMod = attack._previousOrbCritDamageMod;
		}

		/// <summary>
		/// Random.Range with int arguments excludes its upper bound, so each roll lies in [-limit,
		/// 3], where limit is the rounded modified damage capped at 3. For example, a value of 2
		/// gives -2..3. The limit is read through GetModifiedDamagePerPeg, which already includes
		/// the current rolls while RANDOMLY_ROLL_DAMAGE is active in battle.
		/// </summary>
		public void SetRandomRolledDamage()
		{
			int rollLimit = Mathf.Min(Mathf.RoundToInt(GetModifiedDamagePerPeg()), 3);
			_randomDmgMod = UnityEngine.Random.Range(-rollLimit, 4);
			rollLimit = Mathf.Min(Mathf.RoundToInt(GetModifiedDamagePerPeg(1)), 3);
			_randomCritMod = UnityEngine.Random.Range(-rollLimit, 4);
		}

		public void ResetPreviousOrbDamageModifier()
		{
			_previousOrbRegularDamageMod = 0f;
			_previousOrbCritDamageMod = 0f;
		}

		public void AddPreviousOrbDamageModifier(float regularDamage, float critDamage)
		{
			_previousOrbRegularDamageMod += regularDamage;
			_previousOrbCritDamageMod += critDamage;
		}

		/// <summary>
		/// Gets the factor by which the base damage of the attack was increased or decreased by orbs or statuses.
		/// </summary>
		/// <param name="critCount">Use to determine whether to use the crit damage value or not</param>
		public float GetDamageModMultiplier(int critCount = 0)
		{
			// For example, a modified value of 8 over a base of 5 gives 1.6.
			if (critCount > 0)
			{
				return GetModifiedDamagePerPeg(critCount) / CritDamagePerPeg;
			}
			return GetModifiedDamagePerPeg() / DamagePerPeg;
		}

		public virtual void UpdateBattleParameters()
		{
		}

		public virtual void ClearBattleParameters()
		{
		}

		/// <summary>
		/// Blind and Transpherency are checked with RelicEffectActive, while Poison and
		/// Exploitaball go through AttemptUseRelic. Exploitaball applies 2 stacks on crits and 1
		/// otherwise.
		/// </summary>
		public virtual List<StatusEffect> GetStatusEffects(int critCount)
		{
			List<StatusEffect> list = new List<StatusEffect>();
			if (_relicManager.RelicEffectActive(RelicEffect.ATTACKS_DEAL_BLIND))
			{
				list.Add(new StatusEffect(StatusEffectType.Blind, 4));
			}
			if (_relicManager.RelicEffectActive(RelicEffect.ATTACKS_APPLY_TRANSPHERENCY))
			{
				list.Add(new StatusEffect(StatusEffectType.Transpherency, 2));
			}
			if (_relicManager.AttemptUseRelic(RelicEffect.ATTACKS_DEAL_POISON))
			{
				list.Add(new StatusEffect(StatusEffectType.Poison, 1));
			}
			if (_relicManager.AttemptUseRelic(RelicEffect.ATTACKS_APPLY_EXPLOITABALL))
			{
				if (critCount > 0)
				{
					list.Add(new StatusEffect(StatusEffectType.Exploitaball, 2));
				}
				else
				{
					list.Add(new StatusEffect(StatusEffectType.Exploitaball, 1));
				}
			}
			return list;
		}

		/// <summary>
		/// With UnlimitedUpgrades the shown level is Level plus timesUpgraded. A level of zero or
		/// below, or _hideOrbLevel, leaves the bare name.
		/// </summary>
		public string GetNameWithLevel()
		{
			string text = Name;
			UnlimitedUpgrades unlimitedUpgrades = GetComponent<UnlimitedUpgrades>();
			if (!_hideOrbLevel)
			{
				if (Level > 0 && unlimitedUpgrades != null)
				{
					text = text + " (" + LocalizationManager.GetTranslation("Orbs/level_short").Replace("{[ORB_LEVEL]}", (Level + unlimitedUpgrades.timesUpgraded).ToString()) + ")";
				}
				else if (Level > 0)
				{
					text = text + " (" + LocalizationManager.GetTranslation("Orbs/level_short").Replace("{[ORB_LEVEL]}", Level.ToString()) + ")";
				}
			}
			return text;
		}

		public string GetNameWithCustomLevel(int level)
		{
			string text = Name;
			if (level > 0)
			{
				text = text + " (" + LocalizationManager.GetTranslation("Orbs/level_short").Replace("{[ORB_LEVEL]}", level.ToString()) + ")";
			}
			return text;
		}

		/// <summary>
		/// Compares the localized name and Level. Self-damage is compared only when both orbs have
		/// AttackDamagesSelf, so if only one has it they can still be equivalent.
		/// </summary>
		public static bool IsEquivalent(Attack A, Attack B)
		{
			if (A == null || B == null)
			{
				return false;
			}
			if (A.Name != B.Name)
			{
				return false;
			}
			if (A.Level != B.Level)
			{
				return false;
			}
			AttackDamagesSelf selfDamageA = A.GetComponent<AttackDamagesSelf>();
			if (selfDamageA != null)
			{
				AttackDamagesSelf selfDamageB = B.GetComponent<AttackDamagesSelf>();
				if (selfDamageB != null && selfDamageB.selfDamage != selfDamageA.selfDamage)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Trace: bonus 2 with dmgValues [1, 1, 0.5] at 5 per peg gives 2 + 5 + 5 + ceil(2.5) = 15.
		/// With dmgMult 1.5 that is 22.5, floored to 22. Each peg's share is rounded up separately,
		/// before the multiplier.
		/// </summary>
		public virtual float GetDamage(AttackManager attackManager, float[] dmgValues, float dmgMult, int bonus, int critCount = 0, bool displayNegative = false)
		{
			float damage = bonus;
			if (_relicManager.RelicEffectActive(RelicEffect.ALL_ATTACKS_ECHO))
			{
				// PreviousAttackDamage is set by AttackManager.Fire after the previous shot's Fire
				// returns, so this reads the prior shot.
				damage += Mathf.FloorToInt(AttackManager.PreviousAttackDamage * RelicManager.ECHO_CHAMBER_PERCENT);
			}
			float modifiedDamagePerPeg = GetModifiedDamagePerPeg(critCount);
			foreach (float dmgValue in dmgValues)
			{
				damage += Mathf.Ceil(dmgValue * modifiedDamagePerPeg);
			}
			if (critCount > 1 && _relicManager.RelicEffectActive(RelicEffect.ANCIENT_FLEECE))
			{
				// For example, critCount 3 multiplies by 1.3 squared, which is 1.69, before the
				// flat bonus and the multiplier.
				damage *= Mathf.Pow(1.3f, critCount - 1);
			}
			damage += GetFlatDamageBonus();
			damage *= dmgMult;
			// Flooring comes before the zero floor, so displayNegative can return negative whole
			// numbers.
			damage = Mathf.FloorToInt(damage);
			if (displayNegative)
			{
				return damage;
			}
			return Mathf.Max(damage, 0f);
		}

		public float GetFlatDamageBonus()
		{
			AttackFlatDamageModifier flatDamageModifier = GetComponent<AttackFlatDamageModifier>();
			if (flatDamageModifier == null)
			{
				return 0f;
			}
			return flatDamageModifier.GetFlatDamageMod(_deckManager, _relicManager);
		}

		protected float GetDamageMod(float enemyDamageMod)
		{
			// AttemptUseRelic is evaluated first, before the range check. For example, 0.5 becomes
			// 2 when it succeeds.
			if (_relicManager.AttemptUseRelic(RelicEffect.NO_DAMAGE_REDUCTION) && enemyDamageMod > 0f && enemyDamageMod < 1f)
			{
				return 1f / enemyDamageMod;
			}
			if (GetComponent<IgnoreNegativeDamageMods>() != null)
			{
				// With this component, reductions are raised to 1: 0.5 becomes 1, while 1.5 stays
				// 1.5.
				return Mathf.Max(enemyDamageMod, 1f);
			}
			return enemyDamageMod;
		}
	}
}
