/*
 * Draws one status effect in a row: its sprite, its intensity number and a plus badge shown during
 * a pulse. SetData sets the sprite, type and side, then the number; an intensity of zero or less
 * destroys the icon. Pulse enlarges the image and shrinks it back, raises and blinks the plus
 * badge, and flashes the number green. Hovering shows a tooltip, which is hidden on mouse exit or
 * when the icon is disabled.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;
using UnityEngine.UI;
using System.Collections;

namespace Battle.StatusEffects
{
    public class StatusEffectIcon : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _intensityText;
        [SerializeField] private Image _image;
        [SerializeField] private Image _plusIcon;

        [FormerlySerializedAs("_effectType")]
        public StatusEffectType effectType;

        public int intensity { get; protected set; }

        private FlashStatusEffectIcon _hitFlash;
        private bool _mouseOver;

        private Vector3 _plusIconPos;
        private RectTransform _plusIconRectTransform;
        private Tween _activeScaleTween;

        private void Awake()
        {
            _plusIconRectTransform = _plusIcon.GetComponent<RectTransform>();
            // Rest position of the badge, restored after each pulse.
            _plusIconPos = _plusIconRectTransform.anchoredPosition;
        }

        private void OnEnable()
        {
            // Expects a FlashStatusEffectIcon on this object; the setter passes it the current
            // sprite.
            hitFlash = GetComponent<FlashStatusEffectIcon>();
        }

        private void OnDisable()
        {
            // Closes a tooltip that is still open from this icon.
            if (_mouseOver)
            {
                TooltipManager.Instance.HideTooltip();
                _mouseOver = false;
            }
        }

        public FlashStatusEffectIcon hitFlash
        {
            set
            {
                _hitFlash = value;
                // Keeps the flash sprite in step with the icon image.
                _hitFlash.SetSprite(_image.sprite);
            }
        }

        // Held onto this for when we check mouseover
        private bool isOnPlayer;

        /// <summary>
        /// Sets the intensity text and status effect icon based on a StatusEffect
        /// </summary>
        /// <param name="icon"></param>
        /// <param name="intensity"></param>
        public void SetData(Sprite icon, int intensity, StatusEffectType type, bool isOnPlayer)
        {
            this.isOnPlayer = isOnPlayer;
            this.intensity = intensity;
            _image.sprite = icon;
            if (_hitFlash != null)
            {
                _hitFlash.SetSprite(icon);
            }
            effectType = type;
            SetData(intensity);
        }

        public void SetData(int intensity)
        {
            this.intensity = intensity;
            if (intensity <= 0)
            {
                Debug.LogWarning("StatusEffectIcon::SetData: Intensity was <= 0, deleting icon...");
                // Destroy takes effect at the end of the frame.
                Destroy(gameObject);
                return;
            }

            _intensityText.text = intensity.ToString();
        }

        public void Pulse()
        {
            if (_plusIconRectTransform == null)
            {
                return;
            }

            // If we're currently tweening, hard cut us into place before starting the new tween.
            if (_activeScaleTween != null)
            {
                // Completing the old tween first means oldScale is the rest scale. For example, if
                // the image is mid-tween at 1.4 over a rest scale of 1, skipping this would read
                // 1.4 and grow to 2.45.
                _activeScaleTween.Kill(true);
            }

            var ourTransform = _image.transform;

            var oldScale = ourTransform.localScale;
            ourTransform.localScale *= 1.75f;

            _activeScaleTween = ourTransform.DOScale(oldScale, 1f);

            _plusIcon.gameObject.SetActive(true);
            // The badge rises 0.5 units over 0.5 s; coroutines cannot start on an inactive object,
            // so the callback checks first.
            _plusIconRectTransform.DOLocalMoveY(_plusIconRectTransform.anchoredPosition.y + 0.5f, 0.5f).SetEase(Ease.OutCubic).onComplete += () =>
            {
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(BlinkPlus());
                }
            };

            _intensityText.color = Color.green;
            _intensityText.DOColor(Color.white, 0.5f);
        }

        private IEnumerator BlinkPlus()
        {
            // The badge stays visible for 0.1 s, goes transparent for 0.1 s and is visible for 0.1
            // s, then it is reset and hidden.
            var wait = new WaitForSeconds(0.1f);
            yield return wait;

            _plusIcon.color = new Color(1f, 1f, 1f, 0f);
            yield return wait;

            _plusIcon.color = Color.white;
            yield return wait;
            RestorePlusPosition();
        }

        private void RestorePlusPosition()
        {
            _plusIconRectTransform.anchoredPosition = _plusIconPos;
            _plusIcon.gameObject.SetActive(false);
        }

        public void OnMouseOver()
        {
            _mouseOver = true;
            // Runs every frame while hovered; the tooltip sits at the icon, offset by (1, -1).
            TooltipManager.Instance.ShowTooltipStatusEffect(effectType, transform.position, new Vector3(1f, -1f), isOnPlayer, false);
        }

        public void OnMouseExit()
        {
            TooltipManager.Instance.HideTooltip();
            _mouseOver = false;
        }
    }
}
