using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// Switches one slot's visuals between battle, route choice, icon-only and dud states; iconTwo
	/// and highlightFull may be absent, so they are null-checked.
	/// </summary>
	public class SlotManager : MonoBehaviour
	{
		/*
		 * In battle contexts:
		 * - icon refers to the burn/bomb icon that indicates that the slot unlocks burn/explode on navigation
		 * - iconOne refers to the multiplier icon that indicates the multiplier
		 * - iconTwo refers to the attachment icon (HP/Pickaxe/Enrage)
		 * - highlightHalf refers to the upper layer of the top half of the slot that lights up when
		 * the ball bounces off the dome
		 * - highlightFull refers to the upper layer of the bottom half of the full slot that also lights up
		 * when the ball bounces off the dome
		 *
		 * In map contexts:
		 * - icon refers to the node icon (Fight, Gold, etc)
		 * - iconOne is null
		 * - iconTwo is null
		 * - highlightHalf refers to the upper layer of half-navigation halves
		 * - highlightFull refers to the upper layer of a full navigation
		 */

		public SpriteRenderer icon;
		public SpriteRenderer iconOne;
		public SpriteRenderer highlightHalf;

		public SpriteRenderer iconTwo;
		public SpriteRenderer highlightFull;
		
		public GameObject damageSpriteContainerHalf;
		public GameObject damageSpriteContainerFull;
		
		public void ConfigureForBattle()
		{
			ToggleMultiplierVisibility(true);
			if (damageSpriteContainerHalf != null)
			{
				damageSpriteContainerHalf.SetActive(false);
			}
			
			if (damageSpriteContainerFull != null)
			{
				damageSpriteContainerFull.SetActive(false);
			}
			icon.gameObject.SetActive(false);
			iconOne.gameObject.SetActive(false);

			if (iconTwo != null)
			{
				iconTwo.gameObject.SetActive(false);
			}
		}

		public void ConfigureForNavigation(Sprite newIcon, Color highlightColor, float delay = 0f, float duration = 0f)
		{
			// Fading the multiplier texts out leaves them active at zero alpha; ConfigureForBattle
			// reactivates them and fades them back in.
			ToggleMultiplierVisibility(false);
			
			if (damageSpriteContainerHalf != null)
			{
				damageSpriteContainerHalf.SetActive(false);
			}
			
			if (damageSpriteContainerFull != null)
			{
				damageSpriteContainerFull.SetActive(false);
			}
			
			icon.gameObject.SetActive(true);
			icon.sprite = newIcon;
			// Fades in from the icon's current colour at zero alpha, so its tint is kept.
			Color startColor = icon.color;
			startColor.a = 0;

			Sequence appearTween = DOTween.Sequence();
			appearTween.Append(icon.DOColor(icon.color, duration).From(startColor));

			highlightHalf.gameObject.SetActive(true);
			// startColor is reused here and below as the transparent highlight colour for both
			// highlights.
			startColor = highlightColor;
			startColor.a = 0;
			appearTween.Join(highlightHalf.DOColor(highlightColor, duration).From(startColor));

			iconOne.gameObject.SetActive(false);

			if (iconTwo != null)
			{
				iconTwo.gameObject.SetActive(false);
				
				highlightFull.gameObject.SetActive(true);
				appearTween.Join(highlightFull.DOColor(highlightColor, duration).From(startColor));
			}

			// The delay goes in front so the icon and highlights wait together and then fade as
			// one.
			appearTween.PrependInterval(delay);
			appearTween.Play();
		}

		public void ConfigureForIconOnly(Sprite newIcon, float fadeDuration = 0f)
		{
			ToggleNavigationIconVisibility(true);
			// Colliders are turned off so an icon-only slot takes no hits.
			ToggleColliders(false);
			if (highlightHalf != null)
			{
				highlightHalf.gameObject.SetActive(false);
			}
			if (highlightFull != null)
			{
				highlightFull.gameObject.SetActive(false);
			}
			icon.gameObject.SetActive(true);
			icon.sprite = newIcon;
			Color startColor = icon.color;
			startColor.a = 0;
			icon.DOColor(icon.color, fadeDuration).From(startColor);
		}

		/// <summary>
		/// A slot that leads nowhere shows its damage art and hides every icon and highlight.
		/// </summary>
		public void ConfigureDudNavigation()
		{
			ToggleMultiplierVisibility(false);
			
			if (damageSpriteContainerHalf != null)
			{
				damageSpriteContainerHalf.SetActive(true);
			}
			
			if (damageSpriteContainerFull != null)
			{
				damageSpriteContainerFull.SetActive(true);
			}

			icon.gameObject.SetActive(false);
			iconOne.gameObject.SetActive(false);

			if (iconTwo != null)
			{
				iconTwo.gameObject.SetActive(false);
			}

			highlightHalf.gameObject.SetActive(false);

			if (highlightFull != null)
			{
				highlightFull.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// One half of a wide slot: shows the full-slot damage art and lights only the half
		/// highlight.
		/// </summary>
		public void ConfigureHalfNavigation(Color highlightColor, float delay = 0f, float duration = 0f)
		{
			ToggleMultiplierVisibility(false);
			
			if (damageSpriteContainerHalf != null)
			{
				damageSpriteContainerHalf.SetActive(false);
			}
			
			if (damageSpriteContainerFull != null)
			{
				damageSpriteContainerFull.SetActive(true);
			}

			icon.gameObject.SetActive(false);
			iconOne.gameObject.SetActive(false);

			if (iconTwo != null)
			{
				iconTwo.gameObject.SetActive(false);
			}

			highlightHalf.gameObject.SetActive(true);
			Color startColor = highlightColor;
			startColor.a = 0;
			highlightHalf.DOColor(highlightColor, duration).From(startColor);

			if (highlightFull != null)
			{
				highlightFull.gameObject.SetActive(false);
			}
		}

		private void ToggleMultiplierVisibility(bool show)
		{
			// Includes inactive texts, so hidden multipliers are also reactivated before fading
			// in.
			foreach(TMP_Text text in GetComponentsInChildren<TMP_Text>(true))
			{
				if (show)
				{
					text.gameObject.SetActive(true);
					text.enabled = true;
					text.DOFade(1, 0.25f);
				}
				else
				{
					text.DOFade(0, 0.25f);
				}
			}
		}

		public void ToggleNavigationIconVisibility(bool visible)
		{
			icon.gameObject.SetActive(visible);
			if (iconTwo != null)
			{
				iconTwo.gameObject.SetActive(visible);
			}
		}

		public void ToggleColliders(bool enabled)
		{
			Collider2D[] colliders = this.gameObject.GetComponentsInChildren<Collider2D>(true);
			foreach (Collider2D collider in colliders)
			{
				collider.enabled = enabled;
			}
		}
	}
}
