/*
 * Fills one tooltip panel for a status effect, an attack or a relic, in locked or unlocked form,
 * and reports its size so callers can place it. Each Initialize overload turns the name and damage
 * rows on or off, sets the texts, and updates _keywordDescCount from the keyword-description
 * child. The width and height properties read that count to reserve room for the notes.
 * UpdateDamage is static and colours modified damage against base damage, so it can also fill text
 * fields outside this tooltip.
 */
using Battle.Attacks;
using Battle.StatusEffects;
using MoreMountains.Tools;
using PeglinUI.OrbDisplay;
using Relics;
using System.Globalization;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
	public class Tooltip : MonoBehaviour
	{
		[Header("Parameters")]
		public StatusEffectData EffectData;
		public static Color32 DEFAULT_DAMAGE_COLOR = Color.black;
		public static Color32 BETTER_DAMAGE_COLOR = new Color32(0, 106, 0, 255);
		public static Color32 WORSE_DAMAGE_COLOR = new Color32(132, 0, 0, 255);

		public Color defaultColor;
		public Color betterColor;
		public Color worseColor;

		[Header("Scene Refs")]
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI damageText;
		public TextMeshProUGUI critText;
		public TextMeshProUGUI descriptionText;
		public GameObject damageInfo;
		public TooltipKeywordDescriptions keywordDesc;
		/// <summary>
		/// Number of keyword notes shown. Zero means none, and width and height then use the panel
		/// rect alone.
		/// </summary>
		private int _keywordDescCount;

		private RectTransform _rectTransform;

		private const float KEYWORD_WIDTH = 180f;
		private const float KEYWORD_HEIGHT = 75;

		private Attack _attack;

		public float width
		{
			get
			{
				if (!keywordDescActive)
				{
					return _rectTransform.rect.width;
				}
				// Notes sit beside the panel, so one fixed column width is added whenever any
				// exist.
				return _rectTransform.rect.width + KEYWORD_WIDTH;
			}
		}

		public float height
		{
			get
			{
				// Returns the taller of the panel and the stacked notes. With 3 notes the notes
				// need 3 × 75 = 225, so a 180-high panel reports 225.
				if (_rectTransform.rect.height > _keywordDescCount * KEYWORD_HEIGHT)
					return _rectTransform.rect.height;
				return _keywordDescCount * KEYWORD_HEIGHT;
			}

		}

		public Vector3 position
		{
			get { return _rectTransform.anchoredPosition; }
			// Only x and y are kept; z is dropped.
			set { _rectTransform.anchoredPosition = new Vector3(value.x, value.y); }
		}

		private bool keywordDescActive
		{
			get { return (_keywordDescCount > 0); }
		}


		private void Awake()
		{
			_rectTransform = GetComponent<RectTransform>();
		}

		public void Initialize(StatusEffectType type, bool isOnPlayer)
		{
			// Status tooltips show only a description translated under the Statuses/ prefix. The
			// name and damage rows are hidden, and the notes are cleared with an empty string.
			string loc = EffectData.GetStatusEffectDesc(type, isOnPlayer);
			string translation = LocalizationManager.GetTranslation("Statuses/" + loc);
			descriptionText.text = translation;
			nameText.gameObject.SetActive(false);
			damageInfo.gameObject.SetActive(false);
			_keywordDescCount = 0;
			keywordDesc.UpdateString("");
		}

		public void Initialize(Attack attack)
		{
			nameText.gameObject.SetActive(true);
			damageInfo.gameObject.SetActive(true);

			_attack = attack;

			nameText.text = attack.GetNameWithLevel();
			UpdateDamage(_attack, damageText, critText);
			descriptionText.text = attack.Description;

			TooltipKeywordDescriptions componentsInChildren = GetComponentInChildren<TooltipKeywordDescriptions>();

			if (componentsInChildren != null && !string.IsNullOrEmpty(attack.EnglishDescription))
			{
				// Keywords are matched against the English description. The count changes only
				// when that text is non-empty; otherwise the value from the previous Initialize
				// stays.
				_keywordDescCount = componentsInChildren.UpdateString(attack.EnglishDescription);
			}
		}

		public void InitializeLocked(Attack attack)
		{
			nameText.gameObject.SetActive(true);
			damageInfo.gameObject.SetActive(true);
			nameText.text = "???";
			// A blank translation of the attack's locked key falls back to the shared locked-orb
			// description.
			descriptionText.text = LocalizationManager.GetTranslation(attack.LockedName);
			if (string.IsNullOrEmpty(descriptionText.text))
			{
				descriptionText.text = LocalizationManager.GetTranslation(Attack.LOCKED_ORB_DESC_BASE_KEY);
			}

			damageText.text = "?";
			critText.text = "?";
			// Placeholders use the neutral colour, so a previous attack's better or worse colour
			// does not carry over.
			damageText.color = DEFAULT_DAMAGE_COLOR;
			critText.color = DEFAULT_DAMAGE_COLOR;

			// Clears old notes and resets the count, so width and height stop reserving room
			// for them.
			_keywordDescCount = 0;
			GetComponentInChildren<TooltipKeywordDescriptions>().transform.MMDestroyAllChildren(); //destroy any keyword descriptions if there are any
		}

		public void Initialize(Relic relic)
		{
			nameText.gameObject.SetActive(true);
			damageInfo.gameObject.SetActive(false);

			nameText.text = LocalizationManager.GetTranslation(relic.nameKey);
			// Setting the Localize term lets that component fill and retranslate the description.
			// Keyword notes are built separately from the English translation with parameters
			// applied.
			descriptionText.GetComponent<Localize>().Term = relic.descKey;

			TooltipKeywordDescriptions componentsInChildren = GetComponentInChildren<TooltipKeywordDescriptions>();
			if (componentsInChildren != null)
			{
				string translation = LocalizationManager.GetTranslation(relic.descKey, applyParameters: true, overrideLanguage: "English");
				_keywordDescCount = componentsInChildren.UpdateString(translation);
			}
		}

		public void InitializeLocked(Relic relic)
		{
			nameText.gameObject.SetActive(true);
			damageInfo.gameObject.SetActive(false);

			nameText.text = "???";
			descriptionText.text = LocalizationManager.GetTranslation(relic.lockedInfoKey);
			if (string.IsNullOrEmpty(descriptionText.text))
			{
				descriptionText.text = LocalizationManager.GetTranslation(Relic.RELIC_LOCKED_BASE_KEY);
			}

			TooltipKeywordDescriptions componentsInChildren = GetComponentInChildren<TooltipKeywordDescriptions>();
			if (componentsInChildren != null)
			{
				// Locked relics pass the fixed string none rather than any relic text, and the
				// returned count sizes the panel.
				_keywordDescCount = componentsInChildren.UpdateString("none");
			}
		}

		/// <summary>
		/// Shows modified per-peg damage and crit damage: green when above the base value, red when
		/// below, and black when equal. For example, base 3 modified to 4 shows 4 in green. Returns
		/// without change for a null attack.
		/// </summary>
		public static void UpdateDamage(Attack _attack, TextMeshProUGUI damageText, TextMeshProUGUI critText)
		{
			if (_attack == null)
			{
				return;
			}
			float daAma = _attack.DamagePerPeg;
			// GetModifiedDamagePerPeg(0) is compared with DamagePerPeg, and
			// GetModifiedDamagePerPeg(1) with CritDamagePerPeg.
			float daAmaModded = _attack.GetModifiedDamagePerPeg(0);
			float critAma = _attack.CritDamagePerPeg;
			float critAmaModded = _attack.GetModifiedDamagePerPeg(1);
			// Invariant culture keeps the decimal separator the same in every language.
			damageText.text = daAmaModded.ToString(CultureInfo.InvariantCulture);
			if (daAmaModded > daAma)
			{
				damageText.color = BETTER_DAMAGE_COLOR;
			}
			else if (daAmaModded < daAma)
			{
				damageText.color = WORSE_DAMAGE_COLOR;
			}
			else
			{
				damageText.color = DEFAULT_DAMAGE_COLOR;
			}

			critText.text = critAmaModded.ToString();
			if (critAmaModded > critAma)
			{
				critText.color = BETTER_DAMAGE_COLOR;
			}
			else if (critAmaModded < critAma)
			{
				critText.color = WORSE_DAMAGE_COLOR;
			}
			else
			{
				critText.color = DEFAULT_DAMAGE_COLOR;
			}
		}
	}
}
