/*
 * Drives one relic icon: its sprite, an optional new-reward marker, a countdown label, grayscale,
 * a flash, and a tooltip. The tooltip uses the static ShowTooltip and HideTooltip delegates, which
 * every enabled icon joins. Each icon adds CheckDuplicateTooltip to ShowTooltip, so showing one
 * relic fades all other icons, and adds RestoreColor to HideTooltip, so hiding brings all of them
 * back. Update shows the tooltip on a click or after hovering for hoverWaitTime. A pointer exit, a
 * deselect, or a click made away from this icon hides it again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Relics;
using UnityEngine.EventSystems;
using Coffee.UIEffects;

/// <summary>
/// Class that describes the generic behavior of mouseover text for <see cref="Relic"/>s. Extend for passives, actives, and rune icons.
/// </summary>
public class RelicIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public bool alwaysShowTooltip;
    public GameObject newRewardIndicator;

    [HideInInspector]
    public bool shouldShowTooltip = true;

    [Tooltip("Where should the tooltip be anchored? (0,0) is top left, (1,1) is bottom right.")]
    public Vector2 tooltipAnchor = new Vector2(.5f, .5f);

    public float flashTime = .2f;
    public float fadeTime = .6f;
    public float hoverWaitTime = .2f;
    public Color fadeColor = Color.white;

    protected Image _image;
    public TMP_Text countdownText;
    public TMP_Text countdownTextDropShadow;
    
    private Color origColor = Color.white;
    private Color _textFadeColor = Color.white;
    private Color _textOrigColor = Color.white;
    private Color _dropShadowOrigColor = Color.black;
    private Color _dropShadowFadeColor = Color.black;

    private RectTransform _rectTransform;
    public Relic relic;

    private UIEffect _uiEffect;
    public bool grayScaleActive;

    // Tooltip stuff
    public static RelicTooltip ShowTooltip = (Relic a, RectTransform b, Vector2 c) => { };
    public static HideRelicTooltip HideTooltip = (bool a) => { };
    public delegate void HideRelicTooltip(bool onDisable = false);
    public delegate void RelicTooltip(Relic relic, RectTransform icon, Vector2 anchoredPos);
    private float _hoverTime;
    private bool _isMouseOver;
    private bool _isShowingTooltip;
    private bool _isShowingTooltipWithMouseInput;
    private bool _isShowingTooltipWithControllerInput;
    private bool _queueCheckForHideTooltip;

    private void Awake()
    {
        _image = GetComponent<Image>();
        _uiEffect = GetComponent<UIEffect>();
        // The original colors are captured before any fade, because RestoreColor tweens back to
        // them.
        origColor = _image.color;

        if (countdownText != null)
        {
            _textFadeColor = _textOrigColor = countdownText.color;
            // Fade colors keep the text's RGB and take only fadeColor's alpha: white text with a
            // fadeColor alpha of 0.4 fades to (1, 1, 1, 0.4).
            _textFadeColor.a = fadeColor.a;
        }

        if (countdownTextDropShadow != null)
        {
            _dropShadowFadeColor = _dropShadowOrigColor = countdownTextDropShadow.color;
            _dropShadowFadeColor.a = fadeColor.a;
        }
        
        _rectTransform = GetComponent<RectTransform>();
    }

    protected virtual void OnEnable()
    {
        ShowTooltip += CheckDuplicateTooltip;
        HideTooltip += RestoreColor;
    }

    private void OnDisable()
    {
        HideTooltip -= RestoreColor;
        // This icon unsubscribes first, then hides with onDisable true, so the other icons snap
        // their images back instead of tweening.
        HideTooltip(true);

        ShowTooltip -= CheckDuplicateTooltip;
    }

    public void SetRelic(Relic r)
    {
        relic = r;
        _image.sprite = r.sprite;

        if (newRewardIndicator != null)
        {
            // The marker shows only for a real relic that is neither unlocked nor queued for
            // unlock, and only once some cruciball level is unlocked for the chosen class.
            if (!Saving.PersistentPlayerData.Instance.UnlockedRelics.Contains(relic.effect)
                && !Saving.PersistentPlayerData.Instance.QueuedRelicUnlocks.Contains(relic.effect)
                && Saving.PersistentPlayerData.Instance.AnyCruciballUnlockedForClass(StaticGameData.chosenClass)
                && relic.effect != RelicEffect.NONE)
            {
                newRewardIndicator.SetActive(true);
            }
            else
            {
                newRewardIndicator.SetActive(false);
            }
        }

        if (countdownText == null)
        {
            return;
        }
        // A countdown value takes precedence over a uses-per-run count when the relic has both.
        if (RelicManager.relicCountdownValues.ContainsKey(r.effect))
        {
            SetCountdownText(RelicManager.relicCountdownValues[r.effect].ToString());
        }
        else if (RelicManager.relicUsesPerRunCounts.ContainsKey(r.effect))
        {
            SetCountdownText(RelicManager.relicUsesPerRunCounts[r.effect].ToString());
        }
        else
        {
            countdownText.enabled = false;
            countdownTextDropShadow.enabled = false;
        }
    }

    public void Remove()
    {
        // The icon shrinks to zero over fadeTime and is destroyed only once that tween completes.
        transform.DOScale(Vector3.zero, fadeTime).onComplete += Delete;
    }

    private void Delete()
    {
        Destroy(gameObject);
    }

    public virtual void Flash()
    {
        // Tweens the effect's colorFactor from 1 down to 0 over flashTime, using unscaled time so
        // the flash still plays while the game's time scale is zero.
        DOTween.To(() => _uiEffect.colorFactor, (x) => _uiEffect.colorFactor = x, 0f, flashTime).From(1, true).SetUpdate(true);
    }

    public void ApplyGrayscale()
    {
        _uiEffect.effectFactor = 1;
        grayScaleActive = true;
    }

    public void RemoveGrayscale()
    {
        _uiEffect.effectFactor = 0;
        grayScaleActive = false;
    }

    public void HideCountdownText()
    {
        countdownText.enabled = countdownTextDropShadow.enabled = false;
    }

    public void SetCountdownText(string countdown)
    {
        // Relics limited to one use per run or fewer never show a number; with a count of 1 both
        // labels are hidden and the given text is ignored.
        if (RelicManager.relicUsesPerRunCounts.ContainsKey(relic.effect) && RelicManager.relicUsesPerRunCounts[relic.effect] <= 1)
        {
            countdownText.enabled = false;
            countdownTextDropShadow.enabled = false;
            return;
        }
        
        countdownText.enabled = countdownTextDropShadow.enabled = true;
        countdownText.text = countdownTextDropShadow.text = countdown;
    }

    public void ResetCountdownText()
    {
        // This needs an entry in relicCountdownValues; the dictionary indexer throws if the relic
        // has none.
        SetCountdownText(RelicManager.relicCountdownValues[relic.effect].ToString());
    }

    public void Update()
    {
        if (!shouldShowTooltip)
        {
            return;
        }
        
        if (relic != null && !_isShowingTooltip)
        {
            if (alwaysShowTooltip || _isMouseOver)
            {
                bool mousedown = Input.GetMouseButtonDown(0);
                
                // With hoverWaitTime 0.2, the tooltip appears after about 0.2 seconds of hovering,
                // unless a click shows it sooner.
                _hoverTime += Time.deltaTime;

                if (mousedown)
                {
                    _isShowingTooltip = true;
                    // Marking this as a mouse-input tooltip keeps OnPointerExit from hiding it;
                    // only the later click check closes it.
                    _isShowingTooltipWithMouseInput = true;
                    // The previous tooltip is hidden and faded icons are restored first, so the
                    // new ShowTooltip call fades only the icons that differ from this relic.
                    HideTooltip(false);
                    ShowTooltip?.Invoke(relic, _rectTransform, tooltipAnchor);
                }
                else if (_hoverTime >= hoverWaitTime || alwaysShowTooltip)
                {
                    if (!_isShowingTooltip)
                    {
                        _isShowingTooltip = true;
                        HideTooltip(false);
                        ShowTooltip?.Invoke(relic, _rectTransform, tooltipAnchor);
                    }
                }
            }
            
        }

        // A click only sets the flag, at the end of the frame; on the next frame the tooltip is
        // hidden if the pointer is off this icon. Because the flag is set after this check, a
        // click never closes the tooltip it opened in the same frame.
        if (_queueCheckForHideTooltip
            && _isShowingTooltip
            && !_isMouseOver)
        {
            _isShowingTooltipWithMouseInput = false;
            _isShowingTooltip = false;
            _queueCheckForHideTooltip = false;
            HideTooltip(false);
        }
        else
        {
            _queueCheckForHideTooltip = false;
        }

        if (Input.GetMouseButtonDown(0) && !_queueCheckForHideTooltip)
        {
            _queueCheckForHideTooltip = true;
        }
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        _isMouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _hoverTime= 0f;
        _isMouseOver = false;

        // Only hover-opened tooltips close on exit; those opened by a click or by
        // alwaysShowTooltip stay open.
        if (_isShowingTooltip
            && !alwaysShowTooltip
            && !_isShowingTooltipWithMouseInput)
        {
            _isShowingTooltip = false;
            HideTooltip(false);
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Controller selection shows the tooltip at once, with no hover delay.
        _isShowingTooltip = true;
        _isShowingTooltipWithControllerInput = true;
        HideTooltip(false);
        ShowTooltip?.Invoke(relic, _rectTransform, tooltipAnchor);
    }

    public void OnDeselect(BaseEventData data)
    {
        _isShowingTooltipWithControllerInput = false;
        _isShowingTooltip = false;
        HideTooltip(false);
    }

    private void CheckDuplicateTooltip(Relic displayRelic, RectTransform rect, Vector2 anchoredPos)
    {
        // Relics are compared by reference, so only icons holding another relic object reset. They
        // also lose alwaysShowTooltip for good and fade over 0.35 seconds.
        if (relic != displayRelic)
        {
            _hoverTime = 0f;
            _isMouseOver = false;
            _isShowingTooltip = false;
            alwaysShowTooltip = false;
            _image.DOColor(fadeColor, .35f);
            
            if (countdownText != null)
            {
                countdownText.DOColor(_textFadeColor, .35f);
            }

            if (countdownTextDropShadow != null)
            {
                countdownTextDropShadow.DOColor(_dropShadowFadeColor, .35f);
            }
        }
    }

    private void RestoreColor(bool onDisable = false)
    {
        // Killing pending tweens stops a running fade from overriding the restore.
        _image.DOKill();
        if (_image.color != origColor)
        {
            if (!onDisable)
            {
                _image.DOColor(origColor, .35f);
                
                if (countdownText != null)
                {
                    countdownText.DOColor(_textOrigColor, .35f);
                }

                if (countdownTextDropShadow != null)
                {
                    countdownTextDropShadow.DOColor(_dropShadowOrigColor, .35f);
                }
            }
            else
            {
                // On disable only the image is snapped back; the countdown text colors are not
                // touched.
                _image.color = origColor;
            }
        }
    }
}
