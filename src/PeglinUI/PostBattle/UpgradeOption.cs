/*
 * A post-battle button for one choice, whose kind is given by UpgradeType. It shows the orb
 * assigned through SpecifiedOrb with its sprite, animator, level background and new-reward marker,
 * and forwards clicks to the static OnUpgradeOptionClicked delegate. Hovering with a pointer, or
 * selecting with a controller, starts a timer in Update. After 0.3 seconds the orb tooltip is
 * shown through TooltipManager. The tooltip is hidden on exit, deselect, disable, or when
 * SetOptionInactive marks the option as taken.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using PeglinUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PeglinUI.ControllerSupport;
using Battle.Attacks;
using DG.Tweening;
using PeglinUI.OrbDisplay;
using Saving;

namespace PeglinUI.PostBattle
{
	[RequireComponent(typeof(Button))]
	public class UpgradeOption : MonoBehaviour, ISelectHandler, IEventSystemHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
	{
		/// <summary>
		/// A fresh pooler object is created for each enable cycle and destroyed in OnDisable.
		/// </summary>
		private void OnEnable()
		{
			if (_orbInfoWidgetPool == null)
			{
				_orbInfoWidgetPool = new GameObject().AddComponent<ObjectPoolerDict>();
			}
		}

		/// <summary>
		/// Hides an open tooltip so it does not outlive the option.
		/// </summary>
		private void OnDisable()
		{
			_isMouseOver = false;
			if (_isTooltipDisplaying)
			{
				HideTooltip();
			}
			if (_orbInfoWidgetPool != null)
			{
				Destroy(_orbInfoWidgetPool.gameObject);
				_orbInfoWidgetPool = null;
			}
		}

		/// <summary>
		/// The setter needs an Attack on the orb. When orbDisplayImage is set, it also needs a
		/// PachinkoBall and a child SpriteRenderer.
		/// </summary>
		public GameObject SpecifiedOrb
		{
			get
			{
				return _specifiedOrb;
			}
			set
			{
				_specifiedOrb = value;
				_attack = _specifiedOrb.GetComponent<Attack>();
				Animator componentInChildren = _specifiedOrb.GetComponentInChildren<Animator>();
				// Copies the orb's animator controller. A new Animator is added only when
				// _canCreateAnimator is true. That flag starts false and becomes true only after
				// an existing animator is destroyed below.
				if (componentInChildren != null && componentInChildren.runtimeAnimatorController != null)
				{
					if (orbDisplayAnimator == null && _canCreateAnimator)
					{
						orbDisplayAnimator = gameObject.AddComponent<Animator>();
					}
					if (orbDisplayAnimator != null)
					{
						orbDisplayAnimator.enabled = true;
						orbDisplayAnimator.runtimeAnimatorController = componentInChildren.runtimeAnimatorController;
					}
				}
				else if (orbDisplayAnimator != null)
				{
					// The orb has no animator controller, so the display's animator is removed to
					// leave the static sprite in control.
					Destroy(orbDisplayAnimator);
					orbDisplayAnimator = null;
					_canCreateAnimator = true;
				}
				if (orbDisplayImage != null)
				{
					PachinkoBall component = _specifiedOrb.GetComponent<PachinkoBall>();
					orbDisplayImage.sprite = component.sprite;
					orbDisplayImage.color = component.color;
					// Destroy is deferred until after the current update, so the sprite is set
					// again at end of frame, once the removed animator can no longer change it.
					StartCoroutine(ResetSpriteAfterRemovingAnimator(component.sprite));
					// The orb sprite's x scale is used for both axes of the image.
					float x = _specifiedOrb.GetComponentInChildren<SpriteRenderer>().transform.localScale.x;
					orbDisplayImage.transform.localScale = new Vector3(x, x, 1f);
				}
				// Assemball orbs report their own display level. Only levels 2 and 3 have sprites.
				// Any other level leaves the background as it was, including from an earlier orb
				// shown by this option.
				int displayLevel = _attack.Level;
				AssemballAttack assemballAttack = _attack as AssemballAttack;
				if (assemballAttack != null)
				{
					displayLevel = assemballAttack.GetAssemballDisplayLevel();
				}
				if (displayLevel > 1 || _attack.NextLevelPrefab != null)
				{
					if (displayLevel == 2 && _orbLevel2Sprite != null)
					{
						_orbBackgroundImage.sprite = _orbLevel2Sprite;
					}
					else if (displayLevel == 3 && _orbLevel3Sprite != null)
					{
						_orbBackgroundImage.sprite = _orbLevel3Sprite;
					}
				}
				if (newRewardIndicator != null)
				{
					// The marker shows only when the orb's locNameString is neither unlocked nor
					// queued, and the chosen class has any Cruciball unlocked.
					if (!PersistentPlayerData.Instance.UnlockedOrbs.Contains(_attack.locNameString) && !PersistentPlayerData.Instance.QueuedOrbUnlocks.Contains(_attack.locNameString) && PersistentPlayerData.Instance.AnyCruciballUnlockedForClass(StaticGameData.chosenClass))
					{
						newRewardIndicator.SetActive(true);
						return;
					}
					newRewardIndicator.SetActive(false);
				}
			}
		}

		public Attack attack
		{
			get
			{
				return _attack;
			}
		}

		/// <summary>
		/// Caches the button. OnSelect and Update check _button, so they do nothing before Start.
		/// </summary>
		private void Start()
		{
			_button = base.GetComponent<Button>();
			_button.onClick.AddListener(delegate()
			{
				OnClick();
			});
		}

		/// <summary>
		/// Ignored while paused or when nothing is subscribed. Otherwise it passes this option's
		/// upgradeType, its GameObject and SpecifiedOrb.
		/// </summary>
		public void OnClick()
		{
			if (!PauseMenu.Paused)
			{
				Action<UpgradeType, GameObject, GameObject> onUpgradeOptionClicked = null;
				UpgradeOptionClicked handler = UpgradeOption.OnUpgradeOptionClicked;
				if (handler == null)
				{
					return;
				}
				handler(upgradeType, base.gameObject, SpecifiedOrb);
			}
		}

		/// <summary>
		/// Controller or keyboard selection starts the same hover timer as the pointer, with
		/// followMouse false. It is ignored when already hovered or when the button is not
		/// interactable.
		/// </summary>
		public void OnSelect(BaseEventData eventData)
		{
			if (_attack != null && !_isMouseOver && _button != null && _button.interactable)
			{
				_isMouseOver = true;
				_followMouse = false;
			}
		}

		public void OnDeselect(BaseEventData eventData)
		{
			if (_attack != null)
			{
				_isMouseOver = false;
				HideTooltip();
			}
		}

		/// <summary>
		/// Pointer hover counts only when input is pointer-based.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData)
		{
			if (ControllerInputManager.IsPointerBased)
			{
				_isMouseOver = true;
				_followMouse = true;
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			_mouseOverTime = 0f;
			_isMouseOver = false;
			_followMouse = false;
			HideTooltip();
		}

		/// <summary>
		/// Hover time builds up only while the tooltip is hidden. Confirmed upgrade and new-orb
		/// options never show it. Example: at 60 fps, 18 frames reach 0.3 seconds.
		/// </summary>
		private void Update()
		{
			if (!_isTooltipDisplaying && _isMouseOver && upgradeType != UpgradeType.NEW_ORB_CONFIRMED && upgradeType != UpgradeType.UPGRADE_CONFIRMED && _button != null && _button.interactable)
			{
				_mouseOverTime += Time.deltaTime;
				if (_mouseOverTime >= HOVER_MOUSE_TIME)
				{
					_isTooltipDisplaying = true;
					ShowTooltipNew(_followMouse);
				}
			}
		}

		/// <summary>
		/// Marks the option as taken. The orb fades and rises 20 units over 0.5 seconds, the
		/// purchased background is shown, the button stops responding and any tooltip closes.
		/// </summary>
		public void SetOptionInactive()
		{
			orbDisplayImage.DOFade(0f, 0.5f);
			RectTransform component = orbDisplayImage.GetComponent<RectTransform>();
			component.DOLocalMoveY(component.anchoredPosition.y + 20f, 0.5f, false);
			_orbBackgroundImage.GetComponent<Image>().sprite = _orbPurchasedSprite;
			if (newRewardIndicator != null)
			{
				newRewardIndicator.SetActive(false);
			}
			if (_button != null)
			{
				_button.interactable = false;
			}
			if (_isTooltipDisplaying)
			{
				HideTooltip();
			}
		}

		private IEnumerator ResetSpriteAfterRemovingAnimator(Sprite sprite)
		{
			yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
			orbDisplayImage.sprite = sprite;
			yield break;
		}

		private void ShowTooltip()
		{
			_isTooltipDisplaying = true;
			if (_tooltipCanvas == null)
			{
				GameObject gameObject = GameObject.FindWithTag("TooltipCanvas");
				if (gameObject != null)
				{
					_tooltipCanvas = gameObject.GetComponent<Canvas>();
				}
			}
			_infoWidgetGameObject = _orbInfoWidgetPool.InstantiateObject(_infoWidgetPrefab);
			_infoWidgetGameObject.SetActive(true);
			_infoWidgetGameObject.transform.SetParent(_tooltipCanvas.transform);
			_infoWidgetGameObject.transform.localScale = Vector3.one;
			OrbInfoWidget component = _infoWidgetGameObject.GetComponent<OrbInfoWidget>();
			_attack.ClearBattleParameters();
			component.Initialize(_attack);
			component.MoveToPosition(base.transform.position, _widgetOffset);
			_mouseOverTime = 0f;
		}

		private void ShowTooltipNew(bool followMouse)
		{
			if (_attack == null)
			{
				return;
			}
			TooltipManager.Instance.ShowTooltipOrb(_attack, base.transform.position, _widgetOffset, false);
		}

		/// <summary>
		/// The guard means TooltipManager is only told to hide when this option opened the tooltip.
		/// </summary>
		private void HideTooltip()
		{
			if (_isTooltipDisplaying)
			{
				_isTooltipDisplaying = false;
				_mouseOverTime = 0f;
				TooltipManager.Instance.HideTooltip();
			}
		}

		private const float HOVER_MOUSE_TIME = 0.3f;

		[SerializeField]
		private GameObject _infoWidgetPrefab;

		public UpgradeOption.UpgradeType upgradeType;

		[SerializeField]
		private Image orbDisplayImage;

		[SerializeField]
		private Animator orbDisplayAnimator;

		/// <summary>
		/// Allows SpecifiedOrb to add an Animator. It is false by default and set true once the
		/// setter destroys one.
		/// </summary>
		private bool _canCreateAnimator;

		[SerializeField]
		private Image _orbBackgroundImage;

		[SerializeField]
		private Sprite _orbLevel2Sprite;

		[SerializeField]
		private Sprite _orbLevel3Sprite;

		[SerializeField]
		private Sprite _orbPurchasedSprite;

		public GameObject newRewardIndicator;

		private GameObject _specifiedOrb;

		private Attack _attack;

		private Button _button;

		private Canvas _tooltipCanvas;

		[SerializeField]
		private Vector3 _widgetOffset = new Vector3(1f, 1f);

		private bool _isTooltipDisplaying;

		private bool _isMouseOver;

		private bool _followMouse;

		/// <summary>
		/// Seconds of continuous hover or selection, reset on exit and whenever the tooltip hides.
		/// </summary>
		private float _mouseOverTime;

		private ObjectPoolerDict _orbInfoWidgetPool;

		private GameObject _infoWidgetGameObject;

		/// <summary>
		/// Static, so every subscriber receives clicks from all options.
		/// </summary>
		public static UpgradeOption.UpgradeOptionClicked OnUpgradeOptionClicked;

		public enum UpgradeType
		{
			HEALTH_HEAL,
			RANDOM_ORB,
			INSPECT_ORB_FOR_UPGRADE,
			UPGRADE_CONFIRMED,
			INSPECT_NEW_ORB,
			NEW_ORB_CONFIRMED,
			ACCEPT_RELIC,
			SKIP,
			REMOVE_ORB_CONFIRMED,
			DUPLICATE_ORB_CONFIRMED,
			INSPECT_RELIC,
			MAX_HP_INC
		}

		/// <summary>
		/// chosen defaults to null. OnClick passes SpecifiedOrb, which is null when the setter was
		/// never used.
		/// </summary>
		public delegate void UpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton, GameObject chosen = null);
	}
}
