/*
 * Shows floating combat numbers above pegs. Damage, heal, crit and status-effect labels are queued
 * per peg, merged while they wait, and drawn a couple of frames later from a pool of FloatingText
 * objects on the UI canvas. The queue methods key both dictionaries by the peg's instance ID.
 * Update counts each entry down and flushes at most one entry per frame. DisplayFullText stacks an
 * entry's parts vertically, and CreateText places and fades each label. Status effects arrive
 * through the GrantStatusOnPegHits event, which is subscribed only while this component is
 * enabled.
 */
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using Battle.Enemies;
using Battle.Pachinko.BallBehaviours;
using Battle.StatusEffects;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

public class DamageCountDisplay : MonoBehaviour
{
    /// <summary>
    /// One pending label set for a single peg. It collects damage or heal, crit and status data
    /// that may arrive from separate calls before it is drawn. When emptyAction is true, the
    /// damage, heal and crit parts are suppressed.
    /// </summary>
    private struct TextDisplay
    {
        public Vector3 position;
        public float damage;
        public int critCount;
        public bool allowMulticrit;
        public TextType type;
        public StatusEffectType effect;
        public int statusEffectIntensity;
        public bool emptyAction;
    }

    [SerializeField] private Canvas _uiCanvas;
    [SerializeField] private float textFullOpacityTime = 0.25f;
    [SerializeField] private Color critTextColor = Color.yellow;
    [SerializeField] private Color healTextColor = Color.green;
    [SerializeField] private ObjectPool _damageLabelPool;
    private Dictionary<int, TextDisplay> _displaysQueued = new Dictionary<int, TextDisplay>();
    /// <summary>
    /// Frames left before each queued peg's entry is drawn. It must hold a key for every key in
    /// _displaysQueued, because Update reads it unchecked.
    /// </summary>
    private Dictionary<int, int> _frameCountdownDict = new Dictionary<int, int>();
    public enum TextType
    {
        DAMAGE,
        HEAL,
    }
    private int _numberOfFramesToWait = 2;
    private int _framesWaited;
    // z printing problems have caused me to use this weird workaround: printed later toward the front.
    // don't ask too many questions.
    private static float runningZOffset = 0;
    private void OnEnable()
    {
        runningZOffset = 0;

        // A pool is created on the fly if none was assigned, so CreateText always has one to draw
        // from.
        if (_damageLabelPool == null)
        {
            _damageLabelPool = gameObject.AddComponent<ObjectPool>();
        }

        // Paired with the unsubscribe in OnDisable, so status events are only queued while this
        // display is active.
        GrantStatusOnPegHits.OnPegHitStatusEffectApplied += QueueStatusEffectDisplay;
    }

    private void OnDisable()
    {
        GrantStatusOnPegHits.OnPegHitStatusEffectApplied -= QueueStatusEffectDisplay;
    }

    private void Update()
    {
        if (_displaysQueued.Count == 0)
        {
            return;
        }

        // The key is removed after the loop, because removing from a dictionary while enumerating
        // its keys would throw.
        int keyToRemove = -1;

        foreach (var key in _displaysQueued.Keys)
        {
            int framesToWait = _frameCountdownDict[key];
            // A new entry starts at 2. On the first frame it is decremented to 1, and on the
            // second frame 1 - 1 = 0, so it is drawn. Keys after the drawn one are not decremented
            // on that frame.
            if (framesToWait - 1 <= 0)
            {
                DisplayFullText(_displaysQueued[key]);
                keyToRemove = key;
                break;
            }

            _frameCountdownDict[key] = framesToWait - 1;
        }

        if (keyToRemove != -1)
        {
            _displaysQueued.Remove(keyToRemove);
            _frameCountdownDict.Remove(keyToRemove);
        }
    }

    private static TMP_Text _previous;

    public void QueueDamageTextDisplay(Peg peg, float damage, TextType textType, bool emptyAction)
    {
        // A second event for the same peg while it is still waiting updates the queued entry
        // instead of adding another label. The countdown is left unchanged.
        if (_displaysQueued.TryGetValue(peg.GetInstanceID(), out TextDisplay td))
        {
            // replace the existing damage number
            td.damage = damage;
            td.type = textType;
            // emptyAction can only be cleared here, never set. Once any non-empty action is merged
            // in, the damage text is shown.
            if (td.emptyAction && !emptyAction)
                td.emptyAction = false;

            _displaysQueued[peg.GetInstanceID()] = td;
            return;
        }

        TextDisplay textDisplay = new TextDisplay
        {
            position = peg.GetCenterOfPeg(),
            damage = damage,
            type = textType,
            critCount = 0,
            allowMulticrit = false,
            effect = StatusEffectType.None,
            statusEffectIntensity = 0,
            emptyAction = emptyAction
        };

        _displaysQueued.Add(peg.GetInstanceID(), textDisplay);
        // The countdown is added together with the entry so the two dictionaries stay in step.
        _frameCountdownDict.Add(peg.GetInstanceID(), 2);
    }

    /// <summary>
    /// Same merge rule as QueueDamageTextDisplay, but only the crit fields are replaced. Damage and
    /// type are kept.
    /// </summary>
    public void QueueCritTextDisplay(Peg peg, int critCount, bool allowMulticrit, bool emptyAction)
    {
        if (_displaysQueued.TryGetValue(peg.GetInstanceID(), out TextDisplay td))
        {
            td.critCount = critCount;
            td.allowMulticrit = allowMulticrit;
            if (td.emptyAction && !emptyAction)
                td.emptyAction = false;

            _displaysQueued[peg.GetInstanceID()] = td;
            return;
        }

        TextDisplay textDisplay = new TextDisplay
        {
            position = peg.GetCenterOfPeg(),
            damage = 0,
            type = TextType.DAMAGE,
            critCount = critCount,
            allowMulticrit = allowMulticrit,
            effect = StatusEffectType.None,
            statusEffectIntensity = 0,
            emptyAction = emptyAction
        };

        _displaysQueued.Add(peg.GetInstanceID(), textDisplay);
        _frameCountdownDict.Add(peg.GetInstanceID(), 2);
    }

    /// <summary>
    /// Used as the GrantStatusOnPegHits handler. A merge here leaves emptyAction untouched. A new
    /// entry starts with emptyAction set to true, so only the status label shows unless a later
    /// damage or crit event for the peg clears it.
    /// </summary>
    public void QueueStatusEffectDisplay(Peg peg, StatusEffectType effectType, int intensity)
    {
        if (_displaysQueued.TryGetValue(peg.GetInstanceID(), out TextDisplay td))
        {
            td.effect = effectType;
            td.statusEffectIntensity = intensity;
            _displaysQueued[peg.GetInstanceID()] = td;
            return;
        }

        TextDisplay textDisplay = new TextDisplay
        {
            position = peg.GetCenterOfPeg(),
            damage = 0,
            critCount = 0,
            allowMulticrit = false,
            type = TextType.DAMAGE,
            effect = effectType,
            statusEffectIntensity = intensity,
            emptyAction = true
        };

        _displaysQueued.Add(peg.GetInstanceID(), textDisplay);
        _frameCountdownDict.Add(peg.GetInstanceID(), 2);
    }

    const float ADDITIONAL_PEG_TEXT_UP_AMOUNT = .85f;

    /// <summary>
    /// Parts are stacked upward in steps of ADDITIONAL_PEG_TEXT_UP_AMOUNT. For a peg at y = 1 with
    /// a crit and a status, the damage shows at 1, the crit at 1.85 and the status at 2.7.
    /// </summary>
    private void DisplayFullText(TextDisplay display)
    {
        if (display.critCount > 0 && !display.emptyAction)
        {
            DisplayCritText(display.critCount, (Vector2)(display.position + (Vector3.up * ADDITIONAL_PEG_TEXT_UP_AMOUNT)), display.allowMulticrit);
        }

        if (display.effect != StatusEffectType.None)
        {
            // The status goes two steps up whenever critCount is positive, even when emptyAction
            // suppressed the crit label.
            int i = display.critCount > 0 ? 2 : 1;
            Vector3 upSpace = Vector3.up * (ADDITIONAL_PEG_TEXT_UP_AMOUNT * i);
            DisplayStatusEffect(display.effect, (Vector2)(display.position + upSpace), display.statusEffectIntensity);
        }

        if (display.type == TextType.DAMAGE && !display.emptyAction)
        {
            DisplayDamage(display.damage, display.position);
        }
        else if (display.type == TextType.HEAL && !display.emptyAction)
        {
            DisplayHeal(display.damage, display.position);
        }
    }

    public void DisplayDamage(float damage, Vector2 position)
    {
       CreateText(damage.ToString(), position, Color.white, false);
    }

    public void DisplayStatusEffect(StatusEffectType type, Vector2 position, int intensity)
    {
        // Builds a TextMeshPro rich-text line: the intensity followed by an inline sprite named
        // after the upper-cased effect name.
        string sprite = $"+{intensity} <sprite name=\"{type.ToString().ToUpper()}\">";
        CreateText(sprite, position, Color.white, false);
    }

    public void DisplayHeal(float damage, Vector2 position)
    {
       CreateText(damage.ToString(), position, healTextColor, false);
    }

    public void DisplayCritText(int critCount, Vector2 position, bool allowMulticrit = false)
    {
        string locKey;
        // The multi-crit key is used only when allowed and the count exceeds 1. Otherwise the
        // single-crit key is used.
        if (allowMulticrit && critCount > 1)
        {
            locKey = "multi_crit";
        }
        else
        {
            locKey = "Crit!";
        }

        FloatingText text = CreateText(locKey, position, critTextColor, true);

        if (text != null)
        {
            LocalizationParamsManager locParams = text.GetComponent<LocalizationParamsManager>();
            if (locParams != null)
            {
                // The count is injected after the label is created, because the localized text is
                // resolved on the pooled object itself.
                locParams.SetParameterValue("CRIT_COUNT", critCount.ToString(), true);
            }
        }
    }

    public FloatingText CreateText(string textOrLocKey, Vector2 position, Color color, bool localize = false)
    {
        // The pool may hand back nothing. In that case null is returned, and callers check for it.
        var text = _damageLabelPool.GetPooledObject<FloatingText>();
        if (text != null)
        {
            text.transform.SetParent(_uiCanvas.transform);
            text.transform.position = new Vector3(position.x, position.y, runningZOffset);
             // Each label gets a z 0.001 lower than the previous one.
             runningZOffset -= 0.001f;
            if (localize)
            {
                text.ActivateLocalized(textOrLocKey, false);
            }
            else
            {
                text.Activate(textOrLocKey, false);
            }

            TMP_Text txt = text.GetComponent<TMP_Text>();

            // Colour and fade are applied only when the label lives longer than the full-opacity
            // time. For example, with timeToFade 1 and 0.25 here, the label stays opaque for 0.25
            // s and then fades over 0.75 s.
            if (text.timeToFade > textFullOpacityTime)
            {
                txt.color = color;
                txt.DOFade(0f, text.timeToFade - textFullOpacityTime).From(1).SetDelay(textFullOpacityTime);
            }

            // This check runs after the label was positioned, so a reset only affects the next
            // label. The offset keeps growing only while the previously created label is still
            // active.
            if (_previous == null || !_previous.isActiveAndEnabled)
            {
                runningZOffset = 0;
            }

            _previous = txt;

            text.gameObject.SetActive(true);
            return text;
        }

        return null;
    }
}
