/*
 * Turns Unity pointer events on the playfield into static click, drag, release and hover events
 * that other battle code subscribes to. Press, drag and release are passed on only for the left
 * button, only while the application has focus, and only when no orb discard is under way. A
 * discard starts when BattleController.OnOrbDiscarded fires. It ends on
 * OrbDiscardButton.OnDiscardFinished, or after a 1.5 second timeout counted in Update. The
 * detector switches itself off when the player's health is depleted, and the toggle event fires on
 * every enable and disable.
 */
using System.Collections;
using MackySoft;
using UI;
using UI.OrbDisplay;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

namespace Battle
{
	public class PlayfieldMouseDetector : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public delegate void MouseClicked();

		public delegate void MouseDragged();

		public delegate void MouseUp();

		public System.Action OnPlayfieldMouseDetectorToggled = () => { };

		public static bool IsMouseDown = false;
		public static MouseClicked OnMouseClicked = () => { };
		public static MouseDragged OnMouseDragged = () => { };
		public static MouseUp OnMouseUp = () => { };
		public static System.Action OnPlayfieldMouseHoverEnter = () => { };
		public static System.Action OnPlayfieldMouseHoverExit = () => { };

		private bool _discardBlock = false;
		private float _discardBlockTimer = 0f;
		private bool _isInFocus = true;

		private void Update()
		{
			// The timer only counts while a discard is blocking input. Once it reaches 1.5 s, the
			// block lifts even if the discard-finished event never arrives; at 60 fps that takes
			// about 90 frames.
			if (_discardBlock && _discardBlockTimer < 1.5f)
			{
				_discardBlockTimer += Time.deltaTime;
			}
			else if (_discardBlock && _discardBlockTimer >= 1.5f)
			{
				_discardBlock = false;
				_discardBlockTimer = 0;
			}

		}

		private void OnEnable()
		{
			// Focus is read again on enable so that a re-enabled detector does not keep the value
			// it had when it was switched off.
			_isInFocus = Application.isFocused;

			OnPlayfieldMouseDetectorToggled?.Invoke();

			// These are static events, so OnDisable removes the same three handlers to stop an
			// inactive detector from being called.
			PlayerHealthController.OnHealthDepleted += DisableSelf;
			BattleController.OnOrbDiscarded += StartDiscardBlock;
			OrbDiscardButton.OnDiscardFinished += EndDiscardBlock;
		}

		private void OnDisable()
		{
			OnPlayfieldMouseDetectorToggled?.Invoke();

			PlayerHealthController.OnHealthDepleted -= DisableSelf;
			BattleController.OnOrbDiscarded -= StartDiscardBlock;
			OrbDiscardButton.OnDiscardFinished -= EndDiscardBlock;
		}

		private void DisableSelf()
		{
			// Deactivating runs OnDisable, which unsubscribes the handlers and fires the toggle
			// event a second time.
			this.gameObject.SetActive(false);
		}

		private void StartDiscardBlock()
		{
			_discardBlock = true;
		}

		private void EndDiscardBlock()
		{
			_discardBlock = false;
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// Drag and release use the same gate. If a block starts between a press and its
			// release, listeners get OnMouseClicked without a matching OnMouseUp.
			if (eventData.button == PointerEventData.InputButton.Left && _isInFocus && !_discardBlock)
			{
				OnMouseClicked();
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && _isInFocus && !_discardBlock)
			{
				OnMouseDragged();
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && _isInFocus && !_discardBlock)
			{
				OnMouseUp();
			}
		}

		private IEnumerator OnApplicationFocus(bool focus)
		{
			// The focus flag changes only after the current frame ends, so pointer events in the
			// frame where focus changes are still judged by the old value.
			yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
				_isInFocus = focus;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Hover events skip the button, focus and discard checks.
			OnPlayfieldMouseHoverEnter();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			OnPlayfieldMouseHoverExit();
		}
	}
}
