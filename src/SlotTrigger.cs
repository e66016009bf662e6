/*
 * A bottom slot that a pachinko ball drops into. Normally it broadcasts its index through
 * onSlotTriggerActivated and briefly flashes its multiplier label. While switched into a portal,
 * it instead teleports the ball back to the top of the board, up to three times per activation.
 * The multiplier setter maps special negative codes and refreshes the label and flames, and
 * portals are turned off on victory.
 */
using System;
using Battle.Pachinko.BallBehaviours;
using DG.Tweening;
using UnityEngine;

public class SlotTrigger : MonoBehaviour
{
    public SpriteRenderer slotGradient;
    public GameObject damageFlames;
    
    public Color goodColor = Color.yellow;
    public Color badColor = Color.red;
    /// <summary>
    /// Replaced in Awake by the label's starting colour, which the flash returns to.
    /// </summary>
    private Color _originalColor = Color.white;
    
    public int index = -1;
    
    private bool _damageOnEnter;
    public float multiplier
    {
        get => _multiplier;
        set
        {
            // Only values below -1 turn on damage-on-enter and its flames.
            _damageOnEnter = value < -1f;
            // For example, -2 becomes 1 with flames on, -1 becomes 0.5 with flames off because -1
            // is not below -1, and 3 stays 3, showing "x3".
            _multiplier = value switch
            {
                //To allow for mortar to use -1 for damage
                -2 => 1,
                -1 => 0.5f,
                _ => value
            };
            if (_slotText != null)
                _slotText.text = $"x{_multiplier}";
            damageFlames.SetActive(_damageOnEnter);
        }
    }
    private float _multiplier = 1;
    private TMPro.TMP_Text _slotText;

    public delegate void SlotTriggerActivated(int index);
    /// <summary>
    /// Starts as an empty lambda, so the Invoke in OnTriggerEnter2D has a target even with no
    /// subscribers.
    /// </summary>
    public static SlotTriggerActivated onSlotTriggerActivated = (index) => { };

    private bool _isPortal;
    private int _portalUsageCount = 0;
    /// <summary>
    /// Number of teleports a portal allows between calls to TogglePortal.
    /// </summary>
    private const int _portalUsageLimit = 3;

    private void Awake()
    {
        // Inactive children are included; a TMP text child must exist because its colour is read
        // right away.
        _slotText = GetComponentInChildren<TMPro.TMP_Text>(true);
        _originalColor = _slotText.color;
    }

    private void OnEnable()
    {
        BattleController.OnVictory += DisablePortal;
    }

    private void OnDisable()
    {
        BattleController.OnVictory -= DisablePortal;
    }

    private void DisablePortal()
    {
        TogglePortal(false, Color.white);
    }

    public void TogglePortal(bool on, Color portalColor)
    {
        slotGradient.color = portalColor;
        slotGradient.gameObject.SetActive(on);
        _isPortal = on;
        // The count resets on every toggle, so re-enabling a portal grants three fresh uses.
        _portalUsageCount = 0;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        PachinkoBall ball = collision.GetComponent<PachinkoBall>();
        if (ball != null)
        {
            TeleportToTop ttt = collision.GetComponent<TeleportToTop>();
            //Shenanigans because of the different types of portals
            //The previous check was done to only activate portals after the 
            //First shot with the orb, but that has been complicated by Despair Glowglass effectively adding 1 shot for deck cycling
            if (BattleController.AwaitingShotCompletion() && _isPortal && _portalUsageCount++ < _portalUsageLimit
                || ttt != null && ttt.CanTeleport())
            {
                Vector3 newPos = collision.transform.position;
                // Keeps x and z, moving the ball to the board's upper y bound.
                newPos.y = StaticGameData.battleYBounds[1];
                ball.TeleportTo(newPos);
                // After the third portal use the count is 3, and the gradient fades out over 0.65
                // s.
                if(_portalUsageCount >= _portalUsageLimit)
                    slotGradient.DOFade(0, .65f);
                // A teleported ball does not trigger the slot's activation broadcast.
                return;
            }
            else
            {
                onSlotTriggerActivated.Invoke(index);
                // The flash runs only during a shot, on a visible label, and when the multiplier
                // differs from 1 by more than 0.05.
                if (BattleController.AwaitingShotCompletion() && _slotText != null &&  _slotText.isActiveAndEnabled && Math.Abs(_multiplier - 1) > .05f)
                {
                    // Above 1 the label holds yellow for 0.25 s; otherwise it holds red for 0.45
                    // s. Each colour change takes 0.1 s.
                    var color = _multiplier > 1 ? goodColor : badColor;
                    var duration = _multiplier > 1 ? .25f : .45f;
                    var s = DOTween.Sequence();
                    s.Append(_slotText.DOColor(color, .1f));
                    s.AppendInterval(duration);
                    s.Append(_slotText.DOColor(_originalColor,.1f));
                    s.Play();
                }
            }
        }
    }
}
