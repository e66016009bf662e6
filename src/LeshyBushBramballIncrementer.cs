/*
 * Finds the Leshy boss on spawn, triggers its spawn_enemy animation, and caches its status-effect
 * behaviour and first child particle system. An animation event later raises the boss's bramball
 * application intensity and replays those particles.
 */
using Battle.Enemies;
using Battle.Enemies.Behaviours;
using UnityEngine;

public class LeshyBushBramballIncrementer : MonoBehaviour
{
    /// <summary>
    /// Added to the boss's application intensity each time the animation event fires.
    /// </summary>
    public int bramballIntensityIncreaseAmount = 1;
    
    private ApplyStatusEffectsToPlayerBehaviour _leshyApplyStatusEffectsToPlayerBehaviour;
    private ParticleSystem _leshyEnragedParticles;
    
    private void Awake()
    {
        var foundLeshy = FindObjectOfType<LeshyBoss>();
        if (foundLeshy == null)
        {
            // With no boss in the scene, both cached references stay null, so the later animation
            // event does nothing.
            return;
        }
        foundLeshy.GetComponent<Animator>().SetTrigger(Animator.StringToHash("spawn_enemy"));
        _leshyApplyStatusEffectsToPlayerBehaviour = foundLeshy.GetComponent<ApplyStatusEffectsToPlayerBehaviour>();
        _leshyEnragedParticles = foundLeshy.GetComponentInChildren<ParticleSystem>();
    }
    
    /// <summary>
    /// Called by animation event so that sync can be kept with animation
    /// </summary>
    public void IncreaseLeshyBossBramballApplicationIntensity()
    {
        if (_leshyApplyStatusEffectsToPlayerBehaviour != null)
        {
            _leshyApplyStatusEffectsToPlayerBehaviour.IncreaseStatusEffectApplicationIntencity(bramballIntensityIncreaseAmount);
            if (_leshyEnragedParticles != null)
            {
                // Stopping before Play restarts the effect from the beginning even if it is still
                // playing.
                _leshyEnragedParticles.Stop();
                _leshyEnragedParticles.Play();
            }
        }
    }
    
}
