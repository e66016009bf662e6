/*
 * Keeps a carousel of relic icons in step with RelicManager events. It adds, removes, flashes,
 * greys out and relabels icons, and shows extra counter text for the echo and orange-peg relics.
 * It also handles relic tooltips: icon tooltips go through TooltipManager, and reward tooltips use
 * its own RelicTooltip placed at a world position. Handlers are registered in OnEnable and removed
 * in OnDisable, so icons update only while the component is enabled. icons maps each RelicEffect
 * to one displayed icon and is the lookup every handler uses.
 */
using System.Collections.Generic;
using Battle.Attacks;
using Peglin.PegMinigame;
using PeglinUI.LoadoutManager;
using PeglinUI.OrbDisplay;
using Relics;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UI;

public class RelicUI : MonoBehaviour
{
    public GameObject relicIconPrefab;
    public RelicTooltip relicTooltip;

    /// <summary>
    /// Each entry maps a relic effect to its own animated icon prefab. Two entries with the same
    /// effect make the Add in Awake throw.
    /// </summary>
    public AnimatedRelicLinkage[] animatedRelicLinkages;

    /// <summary>
    /// Holds one icon per effect. If the same effect is added twice, the second icon is still
    /// created and added to the carousel but is not tracked here.
    /// </summary>
    private Dictionary<RelicEffect, RelicIcon> icons;
    private Dictionary<RelicEffect, GameObject> _animatedRelicPrefabs;

    private AudioSource _audioSource;
    private ImageCarousel _imageCarousel;

    public ImageCarousel imageCarousel => _imageCarousel;
    
    void Awake()
    {
        icons = new Dictionary<RelicEffect, RelicIcon>();
        _animatedRelicPrefabs = new Dictionary<RelicEffect, GameObject>();
        foreach (var linkage in animatedRelicLinkages)
        {
            _animatedRelicPrefabs.Add(linkage.relicEffect, linkage.iconPrefab);
        }
        
        _audioSource = GetComponent<AudioSource>();
        _imageCarousel = GetComponent<ImageCarousel>();
        
        // The carousel starts empty; AddRelic and RemoveRelic keep it matching the icons.
        _imageCarousel.Initialize(new List<GameObject>(), false);
    }

    private void OnEnable()
    {
        RelicManager.OnRelicsReset += RemoveAll;
        RelicManager.OnRelicAdded += AddRelic;
        RelicManager.OnRelicRemoved += RemoveRelic;
        RelicManager.OnRelicsReset += RemoveAll;
        RelicManager.OnRelicUsed += UseRelic;
        RelicManager.OnRelicEnabled += EnableRelic;
        RelicManager.OnRelicDisabled += DisableRelic;

        RelicManager.OnCountdownDecremented += UpdateRelicCountdown;

        AttackManager.OnFireComplete += FireComplete;

        BattleController.OnBattleStarted += ResetRelicsPage;

        BattleController.OnBattleEnded += BattleEnded;
        BattleController.UpdateBagOfOrangePegsText += UpdateBagOfOrangePegsMuliplierText;

        RelicIcon.ShowTooltip += ShowTooltip;
        RelicIcon.HideTooltip += HideTooltip;

        RelicReward.ShowTooltipWorldPos += ShowTooltipWorldPos;
        RelicReward.HideTooltip += HideTooltip;
    }

    private void OnDisable()
    {
        RelicManager.OnRelicsReset -= RemoveAll;
        RelicManager.OnRelicAdded -= AddRelic;
        RelicManager.OnRelicRemoved -= RemoveRelic;
        RelicManager.OnRelicsReset -= RemoveAll;
        RelicManager.OnRelicUsed -= UseRelic;
        RelicManager.OnRelicEnabled -= EnableRelic;
        RelicManager.OnRelicDisabled -= DisableRelic;

        RelicManager.OnCountdownDecremented -= UpdateRelicCountdown;

        AttackManager.OnFireComplete -= FireComplete;

        BattleController.OnBattleStarted -= ResetRelicsPage;
        BattleController.OnBattleEnded -= BattleEnded;
        BattleController.UpdateBagOfOrangePegsText -= UpdateBagOfOrangePegsMuliplierText;

        RelicIcon.ShowTooltip -= ShowTooltip;
        RelicIcon.HideTooltip -= HideTooltip;

        RelicReward.ShowTooltipWorldPos -= ShowTooltipWorldPos;
        RelicReward.HideTooltip -= HideTooltip;
    }

    /// <summary>
    /// The Relic argument is ignored. Every tracked icon is destroyed, the map is cleared and the
    /// carousel is emptied.
    /// </summary>
    private void RemoveAll(Relic none = null)
    {
        foreach (var icon in icons.Values)
        {
            Destroy(icon.gameObject);
        }

        icons.Clear();
        
        _imageCarousel.RemoveAllElements();
    }

    /// <summary>
    /// Uses the effect's animated prefab when one is linked, otherwise relicIconPrefab.
    /// </summary>
    private void AddRelic(Relic toAdd)
    {
        GameObject iconPrefabToUse;
        if (_animatedRelicPrefabs.ContainsKey(toAdd.effect))
        {
            iconPrefabToUse = _animatedRelicPrefabs[toAdd.effect];
        }
        else
        {
            iconPrefabToUse = relicIconPrefab;
        }
        
        var iconObj = Instantiate(iconPrefabToUse);
        var icon = iconObj.GetComponent<RelicIcon>();
        icon.SetRelic(toAdd);

        if (!icons.ContainsKey(toAdd.effect))
            icons.Add(toAdd.effect, icon);

        // Parenting with worldPositionStays false places the icon by local layout under this
        // object. It then fades from alpha 0 to 1 over half a second.
        iconObj.transform.SetParent(gameObject.transform, false);
        iconObj.GetComponent<Image>().DOFade(1, .5f).From(0);
        
        _imageCarousel.AddElement(iconObj);
    }

    private void RemoveRelic(Relic toRemove)
    {
        // The effect must already be in icons, because the indexer throws for a missing key.
        var icon = icons[toRemove.effect];
        if (icon != null)
        {
            icon.Remove();
            _imageCarousel.RemoveElement(icon.gameObject);
        }

        icons.Remove(toRemove.effect);
    }

    /// <summary>
    /// Flashes the icon and, for relics with a countdown entry, resets its countdown text. The use
    /// sound plays even when no icon is tracked for the relic.
    /// </summary>
    private void UseRelic(Relic relic)
    {
        if (icons.ContainsKey(relic.effect))
        {
            icons[relic.effect].Flash();

            //reset countdowns
            if (RelicManager.relicCountdownValues.ContainsKey(relic.effect))
            {
                icons[relic.effect].ResetCountdownText();
            }
        }

        if (relic.useSfx != null)
        {
            _audioSource.PlayOneShot(relic.useSfx);
        }
    }

    private void EnableRelic(Relic relic)
    {
        // The grayScaleActive checks here and in DisableRelic stop grayscale from being removed or
        // applied twice.
        if (icons.ContainsKey(relic.effect) && icons[relic.effect].grayScaleActive)
            icons[relic.effect].RemoveGrayscale();
    }

    private void DisableRelic(Relic relic)
    {
        if (icons.ContainsKey(relic.effect) && !icons[relic.effect].grayScaleActive)
            icons[relic.effect].ApplyGrayscale();
    }

    private void FireComplete()
    {
        if (icons.ContainsKey(RelicEffect.ALL_ATTACKS_ECHO))
        {
            // The echo value is the previous attack's damage times ECHO_CHAMBER_PERCENT, rounded
            // down. For example, damage 30 with a percent of 0.25 shows "7".
            var echoDamage = Mathf.FloorToInt(AttackManager.PreviousAttackDamage * RelicManager.ECHO_CHAMBER_PERCENT);
            icons[RelicEffect.ALL_ATTACKS_ECHO].SetCountdownText(echoDamage.ToString());
        }
    }

    private void UpdateBagOfOrangePegsMuliplierText(float multiplier)
    {
        if (icons.ContainsKey(RelicEffect.PEG_CLEAR_DAMAGE_SCALING))
        {
            // Uses default float formatting, so a multiplier of 1.5 shows "x1.5".
            icons[RelicEffect.PEG_CLEAR_DAMAGE_SCALING].SetCountdownText("x" + multiplier);
        }
    }

    private void BattleEnded()
    {
        // Hides the echo counter at battle end so no stale damage value stays on the icon.
        ClearEchoCounter();
    }

    private void ClearEchoCounter()
    {
        if (icons.ContainsKey(RelicEffect.ALL_ATTACKS_ECHO))
        {
            icons[RelicEffect.ALL_ATTACKS_ECHO].HideCountdownText();
        }
    }

    private void UpdateRelicCountdown(Relic relic, int countdown)
    {
        if (icons.ContainsKey(relic.effect))
        {
            icons[relic.effect].SetCountdownText(countdown.ToString());
        }
    }

    private void ShowTooltip(Relic relic, RectTransform iconRect, Vector2 anchorPoint)
    {
        // Icon tooltips go to the shared TooltipManager at the icon's world position and do not
        // use the local relicTooltip.
        TooltipManager.Instance.ShowTooltipRelic(relic, iconRect.transform.position, anchorPoint);
    }

    /// <summary>
    /// Places relicTooltip the way RelicTooltip.ShowTooltip does, except the icon is a fixed 12×12
    /// box at the given world position. That box's full width or height is used instead of size
    /// times pivot. For example, anchor.x above 0.5 with a tooltip 100 wide at pivot 0.5 gives +12
    /// + 50 = +62.
    /// </summary>
    private void ShowTooltipWorldPos(Relic relic, Vector2 worldAnchorPosition, Vector2 anchorPoint)
    {
        relicTooltip.gameObject.SetActive(true);
        
        var myRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect;

        //------POSITIONING-------
        var rectTransform = relicTooltip.GetComponent<RectTransform>();
        var tooltipRect = rectTransform.rect;

        var iconRect = new Rect(worldAnchorPosition, new Vector2(12, 12));

        rectTransform.position = worldAnchorPosition;
        var originalAnchor = rectTransform.anchoredPosition;

        var btnAnchorOffset = Vector2.zero;

        //Determine offset from iconRect corner, if any
        if (anchorPoint.x < 0.5f)
        {
            btnAnchorOffset.x = -((iconRect.width) + (tooltipRect.width * rectTransform.pivot.x));
        }
        else if (anchorPoint.x > 0.5f)
        {
            btnAnchorOffset.x = (iconRect.width) + (tooltipRect.width * rectTransform.pivot.x);
        }

        if (anchorPoint.y < 0.5f)
        {
            btnAnchorOffset.y = -((iconRect.height) + (tooltipRect.height * rectTransform.pivot.y));
        }
        else if (anchorPoint.y > 0.5f)
        {
            btnAnchorOffset.y = (iconRect.height) + (tooltipRect.height * rectTransform.pivot.y);
        }
        rectTransform.anchoredPosition += btnAnchorOffset;

        //Calculate a clamp range
        var minX = tooltipRect.width * rectTransform.pivot.x;
        var maxX = myRect.width - (rectTransform.sizeDelta.x * (1f - rectTransform.pivot.x));
        var minY = -1f * (myRect.height - (rectTransform.sizeDelta.y * rectTransform.pivot.y));
        var maxY = -1f * rectTransform.sizeDelta.y * (1f - rectTransform.pivot.y);

        //Calculate edge overage
        var tooltipAnchor = rectTransform.anchoredPosition;

        var refitOffset = btnAnchorOffset;

        //horzontal
        if (tooltipAnchor.x < minX)
        {
            //reflip
            refitOffset.x = -((iconRect.width) + (tooltipRect.width * rectTransform.pivot.x));
        }
        else if (tooltipAnchor.x > maxX)
        {
            //reflip
            refitOffset.x = (iconRect.width) + (tooltipRect.width * rectTransform.pivot.x);
        }

        //vertical
        if (tooltipAnchor.y < minY)
        {
            //reflip
            refitOffset.y = -((iconRect.height) + (tooltipRect.height * rectTransform.pivot.y));
        }
        else if (tooltipAnchor.y > maxY)
        {
            //reflip
            refitOffset.y = (iconRect.height) + (tooltipRect.height * rectTransform.pivot.y);
        }

        if (refitOffset != btnAnchorOffset)
        {
            rectTransform.anchoredPosition = originalAnchor + btnAnchorOffset;
        }

        //Calculate edge overage
        tooltipAnchor = rectTransform.anchoredPosition;
        rectTransform.anchoredPosition = new Vector2(Mathf.Clamp(tooltipAnchor.x, minX, maxX),
            Mathf.Clamp(tooltipAnchor.y, minY, maxY));
        //-------END POSITION------
        
        relicTooltip.SetupTooltip(relic);
    }

    /// <summary>
    /// The onDisable argument is ignored. Both the shared tooltip and the local relicTooltip are
    /// hidden, the local one only if it is still assigned.
    /// </summary>
    private void HideTooltip(bool onDisable = false)
    {
        TooltipManager.Instance.HideTooltip();
        if (relicTooltip != null)
            relicTooltip.gameObject.SetActive(false);
    }

    private void ResetRelicsPage()
    {
        if (_imageCarousel != null)
        {
            // Shows the first carousel page at battle start.
            _imageCarousel.ShowPage(0);
        }
    }
}
