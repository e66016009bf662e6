/*
 * Fills a relic tooltip's header and description and places the tooltip beside a relic icon. The
 * description is either localized or, for locked relics, a placeholder. ShowTooltip activates the
 * tooltip and offsets it from the icon toward the side named by anchorPoint. It then clamps the
 * tooltip inside the parent canvas and finally calls one of the two setup methods.
 */
using PeglinUI.OrbDisplay;
using Relics;
using TMPro;
using UnityEngine;
using LocalizationManager = I2.Loc.LocalizationManager;
using Localize = I2.Loc.Localize;

public class RelicTooltip : MonoBehaviour
{
    public TMP_Text headerText;
    public TMP_Text descriptionText;

    /// <summary>
    /// The header gets translated text directly, while the description is set through the Localize
    /// component's Term so that component renders it. The keyword helper is given the description
    /// translated explicitly into English.
    /// </summary>
    public void SetupTooltip(Relic relic)
    {
        headerText.text = LocalizationManager.GetTranslation(relic.nameKey);
        descriptionText.GetComponent<Localize>().Term = relic.descKey;

        var tooltipKeywordDescriptions = GetComponentInChildren<TooltipKeywordDescriptions>();
        if (tooltipKeywordDescriptions != null)
        {
            var relicDescription = LocalizationManager.GetTranslation(relic.descKey, true, 0, true, true, null, "English");
            tooltipKeywordDescriptions.UpdateString(relicDescription);
        }
    }

    public void SetupTooltipLocked(Relic relic)
    {
        // Used for locked relics. If the relic's locked key translates to null or empty, the
        // shared RELIC_LOCKED_BASE_KEY text is used, and the keyword helper is given the literal
        // "none".
        headerText.text = "???";

        //If the relic doesn't have a specified "locked desc", use the default
        var infoText = LocalizationManager.GetTranslation(relic.lockedInfoKey);
        if (string.IsNullOrEmpty(infoText))
        {
            infoText = LocalizationManager.GetTranslation(Relic.RELIC_LOCKED_BASE_KEY);
        }

        descriptionText.text = infoText;

        var tooltipKeywordDescriptions = GetComponentInChildren<TooltipKeywordDescriptions>();
        if (tooltipKeywordDescriptions != null)
            tooltipKeywordDescriptions.UpdateString("none");
    }

    /// <summary>
    /// anchorPoint is read per axis: below 0.5 moves the tooltip to the negative side, above 0.5 to
    /// the positive side, and exactly 0.5 leaves it centred on the icon. The offset is the icon
    /// size times the icon pivot plus the tooltip size times the tooltip pivot. For example, an
    /// icon 20 wide with pivot 0.5, a tooltip 100 wide with pivot 0.5, and anchor.x 1 give +10 + 50
    /// = +60.
    /// </summary>
    public void ShowTooltip(Relic relic, RectTransform iconRect, Vector2 anchorPoint, bool isUnlocked = true)
    {
        //Check that the tooltip fits on screen, clamp if it doesn't.
        gameObject.SetActive(true);
        
        var myRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>().rect;

        //------POSITIONING-------
        var rectTransform = gameObject.GetComponent<RectTransform>();
        var tooltipRect = rectTransform.rect;

        // Starts from the icon's world position, then works in anchoredPosition space, where the
        // offsets and clamp limits apply.
        transform.position = iconRect.transform.position;
        var originalAnchor = rectTransform.anchoredPosition;

        var btnAnchorOffset = Vector2.zero;
        var iconPivotOffset = iconRect.pivot;

        //Determine offset from iconRect corner, if any
        if (anchorPoint.x < 0.5f)
        {
            btnAnchorOffset.x = -((iconRect.rect.width * iconPivotOffset.x) + (tooltipRect.width * rectTransform.pivot.x));
        }
        else if (anchorPoint.x > 0.5f)
        {
            btnAnchorOffset.x = (iconRect.rect.width * iconPivotOffset.x) + (tooltipRect.width * rectTransform.pivot.x);
        }

        if (anchorPoint.y < 0.5f)
        {
            btnAnchorOffset.y = -((iconRect.rect.height * iconPivotOffset.y) + (tooltipRect.height * rectTransform.pivot.y));
        }
        else if (anchorPoint.y > 0.5f)
        {
            btnAnchorOffset.y = (iconRect.rect.height * iconPivotOffset.y) + (tooltipRect.height * rectTransform.pivot.y);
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
            refitOffset.x = -((iconRect.rect.width * iconPivotOffset.x) + (tooltipRect.width * rectTransform.pivot.x));
        }
        else if (tooltipAnchor.x > maxX)
        {
            //reflip
            refitOffset.x = (iconRect.rect.width * iconPivotOffset.x) + (tooltipRect.width * rectTransform.pivot.x);
        }

        //vertical
        if (tooltipAnchor.y < minY)
        {
            //reflip
            refitOffset.y = -((iconRect.rect.height * iconPivotOffset.y) + (tooltipRect.height * rectTransform.pivot.y));
        }
        else if (tooltipAnchor.y > maxY)
        {
            //reflip
            refitOffset.y = (iconRect.rect.height * iconPivotOffset.y) + (tooltipRect.height * rectTransform.pivot.y);
        }

        if (refitOffset != btnAnchorOffset)
        {
            rectTransform.anchoredPosition = originalAnchor + btnAnchorOffset;
        }

        //Calculate edge overage
        tooltipAnchor = rectTransform.anchoredPosition;
        // The final clamp holds the tooltip inside those limits whatever offset was applied
        // before.
        rectTransform.anchoredPosition = new Vector2(Mathf.Clamp(tooltipAnchor.x, minX, maxX),
            Mathf.Clamp(tooltipAnchor.y, minY, maxY));
        //-------END POSITION------

        if (isUnlocked)
            SetupTooltip(relic);
        else
            SetupTooltipLocked(relic);
    }
}
