/*
 * Drives a left/right carousel over a list of text items, stepping on arrow clicks or on
 * horizontal input while this object is selected and input is not pointer based. Each step clamps
 * the index, redraws the text and arrows, calls the virtual ApplyOption that subclasses use to
 * send the value out, and raises a hover sound event. Listeners, including a language change hook
 * that retranslates the shown text, are added on enable and removed on disable.
 */
using I2.Loc;
using UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Rewired;
using Rewired.Integration.UnityUI;

namespace PeglinUI.SettingsMenu.Options
{
	public class CarouselOptions : MonoBehaviour
	{
		[Header("Scene References")]
		[SerializeField]
		private Button _leftArrow;
		[SerializeField]
		private Button _rightArrow;
		[SerializeField]
		private TextMeshProUGUI _optionText;

		[Header("Parameters")]
		public CarouselTextItem[] textItems;

		/// <summary>
		/// Index into textItems of the shown entry. Subclasses set it before calling ShowOption and
		/// read it in ApplyOption.
		/// </summary>
		protected int _displayedOptionIndex;

		private RewiredEventSystem _eventSystem;
		private bool _horizontalAxisDetected;
		private Player _player;

		private void OnEnable()
		{
			if (_eventSystem == null)
			{
				_eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
			}

			if (_player == null)
			{
				_player = ReInput.players.GetPlayer(0);
			}

			_leftArrow.onClick.AddListener (ScrollOptionLeft);
			_rightArrow.onClick.AddListener (ScrollOptionRight);
			LanguageSelect.OnLanguageChangeAction += TranslateOptionText;
		}

		private void OnDisable()
		{
			_leftArrow.onClick.RemoveListener (ScrollOptionLeft);
			_rightArrow.onClick.RemoveListener (ScrollOptionRight);
			LanguageSelect.OnLanguageChangeAction -= TranslateOptionText;
		}

		private void Update()
		{
			if (_eventSystem.currentSelectedGameObject == gameObject && !ControllerSupport.ControllerInputManager.IsPointerBased)
			{
				float horizontalInput = _player.GetAxis("Horizontal");
				// UIHorizontal is read only when the Horizontal axis is exactly zero.
				if (horizontalInput == 0) {
                    horizontalInput = _player.GetAxis("UIHorizontal");
                }
				// The detected flag makes a held axis step only once per push. Pushes past either
				// end are ignored here instead of being clamped.
				if(horizontalInput < 0 && !_horizontalAxisDetected && _displayedOptionIndex > 0)
				{
					_horizontalAxisDetected = true;
					ScrollOptionLeft ();
				}
				else if(horizontalInput > 0 && !_horizontalAxisDetected && _displayedOptionIndex < textItems.Length - 1)
				{
					_horizontalAxisDetected = true;
					ScrollOptionRight ();
				}
				// The flag clears only when the axis returns to exactly zero, so the next push can
				// step again.
				if(horizontalInput == 0)
				{
					_horizontalAxisDetected = false;
				}
			}
		}

		public virtual void ApplyOption()
		{
		}

		private void ScrollOptionLeft()
		{
			// Clamping keeps clicks at the ends in range. With 3 items at index 0, 0-1 clamps back
			// to 0, but ShowOption, ApplyOption and the sound still run.
			_displayedOptionIndex = Mathf.Clamp (_displayedOptionIndex - 1, 0, textItems.Length - 1);
			ShowOption ();
			ApplyOption ();
			
			ButtonHandleHover.OnUIButtonHover?.Invoke(2);
		}

		private void ScrollOptionRight()
		{
			_displayedOptionIndex = Mathf.Clamp (_displayedOptionIndex + 1, 0, textItems.Length - 1);
			ShowOption ();
			ApplyOption ();

			ButtonHandleHover.OnUIButtonHover?.Invoke(2);
		}

		protected void ShowOption()
		{
			TranslateOptionText ();
			CheckShowArrows ();
			// Show runs before hide, so at an end the arrow is turned on and then off again. With
			// a single item, both arrows end up hidden.
			CheckHideArrows ();
		}

		public void TranslateOptionText()
		{
			// Marked items are looked up as translation keys. Other items show their text
			// unchanged.
			CarouselTextItem cti = textItems [_displayedOptionIndex];
			_optionText.text = (cti.isTranslatable)
				? LocalizationManager.GetTranslation(cti.item)
				: cti.item;
		}

		private void CheckShowArrows()
		{
			if(_displayedOptionIndex < textItems.Length - 1)
			{
				_rightArrow.gameObject.SetActive (true);
			}
			if(_displayedOptionIndex > 0)
			{
				_leftArrow.gameObject.SetActive (true);
			}
		}

		private void CheckHideArrows()
		{
			if(_displayedOptionIndex == textItems.Length - 1)
			{
				_rightArrow.gameObject.SetActive (false);
			}
			if(_displayedOptionIndex == 0)
			{
				_leftArrow.gameObject.SetActive (false);
			}
		}
	}
}
