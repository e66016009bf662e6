/*
 * Raises the static fire event from button input. When an aim limiter relic is active, the shot
 * fires on press and the following release is skipped, so one press and release fires only once.
 */
using Relics;
using UnityEngine;

public class PachinkoFireButton : MonoBehaviour
{
    public delegate void FireButtonPressed();

    public static FireButtonPressed OnFireButtonPressed = () => { };

    [SerializeField] RelicManager _relicManger;

    /// <summary>
    /// Set when the press has already fired, so the next FireButton call only clears the flag.
    /// </summary>
    bool _alreadyFired = false;

    public void FireButtonDepressed()
    {
        // Nothing happens on press without a relic manager or during the pre-battle pause.
        if (_relicManger != null && !BattleController.preBattlePause)
        {
            // Pre start the aim relic.
            if (_relicManger.RelicEffectActive(RelicEffect.AIM_LIMITER) || _relicManger.RelicEffectActive(RelicEffect.AIM_LIMITER_MULTIBALL))
            {
                _alreadyFired = true;
                OnFireButtonPressed();
            }
        }
    }

    public void FireButton()
    {
        // If loaded in battle while firing is not possible, return early.
        if (BattleController.preBattlePause) { return; }
        if (_alreadyFired)
        {
            _alreadyFired = false;
            return;
        }
        OnFireButtonPressed();
    }
}
