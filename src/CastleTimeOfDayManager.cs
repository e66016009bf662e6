/*
 * Restyles the castle for day, evening or night by changing the window sprites, the shadow and
 * light tints, and whether the natural light object is active. While enabled, it listens to the
 * map controller's return event and passes that event's index into SetDaytime.
 */
using UnityEngine;
using Map;

public class CastleTimeOfDayManager : MonoBehaviour
{
    public Sprite flatWindowDaySprite,
                  flatWindowEveningSprite,
                  flatWindowNightSprite,
                  angledWindowDaySprite,
                  angledWindowEveningSprite,
                  angledWindowNightSprite;

    public SpriteRenderer[] flatWindowRenderers,
                            angledWindowRenderers;

    public GameObject naturalLight;

    public Color shadowDayTint,
                 shadowEveningTint,
                 shadowNightTint;
    public SpriteRenderer shadowRenderer;

    public Color lightDayTint,
                 lightEveningTint,
                 lightNightTint;
    public SpriteRenderer lightRenderer;

    public enum CastleTimeOfDay
    {
        DAY,
        EVENING,
        NIGHT,
    }

    private int internalIndex;

    /// <summary>
    /// The handler is added on enable and removed on disable, so the static event never calls a
    /// disabled or destroyed manager.
    /// </summary>
    private void OnEnable()
    {
        MapController.OnMapReturnEvent += SetDaytime;
    }

    private void OnDisable()
    {
        MapController.OnMapReturnEvent -= SetDaytime;

    }
    public void SetDaytime(int index)
    {
        Sprite flat, angled;
        Color shadowToSet, lightToSet;

        // The index is cast straight to the enum, so 0 is DAY, 1 is EVENING and 2 is NIGHT.
        CastleTimeOfDay time = (CastleTimeOfDay)index;

        switch (time)
        {
            case CastleTimeOfDay.DAY:
                flat = flatWindowDaySprite;
                angled = angledWindowDaySprite;
                shadowToSet = shadowDayTint;
                lightToSet = lightDayTint;
                // Natural light stays on for day and evening and is switched off only at night.
                naturalLight.SetActive(true);
                break;
            case CastleTimeOfDay.EVENING:
                flat = flatWindowEveningSprite;
                angled = angledWindowEveningSprite;
                shadowToSet = shadowEveningTint;
                lightToSet = lightEveningTint;
                naturalLight.SetActive(true);
                break;
            case CastleTimeOfDay.NIGHT:
                flat = flatWindowNightSprite;
                angled = angledWindowNightSprite;
                shadowToSet = shadowNightTint;
                lightToSet = lightNightTint;
                naturalLight.SetActive(false);
                break;
            // Any other index, such as 3 or -1, falls back to the full day look.
            default:
                flat = flatWindowDaySprite;
                angled = angledWindowDaySprite;
                shadowToSet = shadowDayTint;
                lightToSet = lightDayTint;
                naturalLight.SetActive(true);
                break;

        }

        // Every renderer in each array gets the same sprite for the chosen time.
        foreach(var renderer in flatWindowRenderers)
        {
            renderer.sprite = flat;
        }
        foreach (var renderer in angledWindowRenderers)
        {
            renderer.sprite = angled;
        }

        // The tints are set as renderer colours, which multiply the sprites' own colours.
        shadowRenderer.color = shadowToSet;
        lightRenderer.color = lightToSet;

        return;
    } 
}
