/*
 * Plays UI sound effects in answer to static events raised by buttons, toggles and hover handlers.
 * It subscribes in OnEnable and unsubscribes in OnDisable, and picks a clip for each click type.
 * Hover sounds play through a second audio source whose pitch is set per note. They stay muted
 * until one frame after Start.
 */
using System;
using System.Collections;
using Data.Audio;
using JetBrains.Annotations;
using UI;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace PeglinUI
{
	[RequireComponent(typeof(AudioSource))]
	public class UIAudioManager : MonoBehaviour
	{
		private const float TRANSPOSE = -4f;

		[SerializeField] private UISfx uiSfx;
		[SerializeField] private AudioSource _uiAudioSource;
		[SerializeField] private AudioSource _pitchableAudioSource;

		/// <summary>
		/// Starts as an empty delegate, so it can be invoked with no subscribers without a null
		/// check.
		/// </summary>
		public static Action InvalidSelectionSfxRequested = () => { };

		private bool _hoverSoundEnabled;

		private void Start()
		{
			StartCoroutine(EnableHoverSound());
		}


		/// <summary>
		/// Waiting one frame mutes hover events raised during the first frame after Start.
		/// </summary>
		private IEnumerator EnableHoverSound()
		{
			yield return null;
			_hoverSoundEnabled = true;
		}

		private void OnEnable() 
		{
			// Falls back to the required AudioSource on this object when none is assigned in the
			// inspector.
			if (_uiAudioSource == null)
			{
				_uiAudioSource = GetComponent<AudioSource>();
			}
			UIButtonClickEventDispatcher.OnUIButtonClicked += PlayClickSound;
			UIButtonClickEventDispatcher.OnUIButtonCustomSfx += PlayCustomSound;
            ButtonHandleHover.OnUIButtonHover += PlayHoverSound;
            InvalidSelectionSfxRequested += PlayInvalidSelectionSfx;
		}

		private void PlayClickSound(ButtonSfx buttonSfx)
		{
			// Click types not listed below keep the generic click sound, and a null clip plays
			// nothing.
			AudioClip clickSfx = uiSfx.ButtonClickSound;
			switch (buttonSfx)
			{
				case ButtonSfx.Confirm:
					clickSfx = uiSfx.ConfirmButtonClickSound;
					break;
				case ButtonSfx.Back:
					clickSfx = uiSfx.BackButtonClickSound;
					break;
				case ButtonSfx.Open:
					clickSfx = uiSfx.WindowOpenSound;
					break;
				case ButtonSfx.Close:
					clickSfx = uiSfx.WindowCloseSound;
					break;
				case ButtonSfx.AddOrb:
					clickSfx = uiSfx.AddOrbSound;
					break;
				case ButtonSfx.UpgradeOrb:
					clickSfx = uiSfx.UpgradeOrbSound;
					break;
				case ButtonSfx.RemoveOrb:
					clickSfx = uiSfx.RemoveOrbSound;
					break;
				case ButtonSfx.AddRelic:
					clickSfx = uiSfx.AddRelicSound;
					break;
			}

			if (clickSfx != null)
			{
				_uiAudioSource.PlayOneShot(clickSfx);
			}
		}

		/// <summary>
		/// Make a music note, but pass the notes through TRANSPOSE
		/// </summary>
		/// <param name="noteOffset">number of half steps past TRANSPOSE to play the note</param>
		private void PlayHoverSound(int noteOffset = 0)
		{
			// Uses the pitch ratio 2^(semitones/12). Offset 0 gives 2^(-4/12) ≈ 0.79, and offset 4
			// gives 1.0, the clip's own pitch.
			float pitchShift = Mathf.Pow(2, (noteOffset + TRANSPOSE) / 12f);
			_pitchableAudioSource.pitch = pitchShift;
			// Pitch is still set while muted; only playback is skipped.
			if (_hoverSoundEnabled)
			{
				_pitchableAudioSource.PlayOneShot(uiSfx.HoverSound); 
			}
		}

		private void PlayInvalidSelectionSfx()
		{
			_uiAudioSource.PlayOneShot(uiSfx.InvalidSelectionSound);
		}

		private void PlayCustomSound(AudioClip customSfx)
		{
			_uiAudioSource.PlayOneShot(customSfx);
		}

		private void OnDisable() 
		{
			UIButtonClickEventDispatcher.OnUIButtonClicked -= PlayClickSound;
			UIButtonClickEventDispatcher.OnUIButtonCustomSfx -= PlayCustomSound;
			ButtonHandleHover.OnUIButtonHover -= PlayHoverSound;
			InvalidSelectionSfxRequested -= PlayInvalidSelectionSfx;
        }
    }
}
