/*
 * Plays peg, coin, wall-bounce, bomb and crit sounds in response to static game events,
 * subscribing in OnEnable and unsubscribing in OnDisable. Regular and delayed-death peg sounds go
 * through a dedicated source whose pitch rises with the number of pegs hit, while the other
 * effects use a shared source. Some clips are capped by playAudioClipWithMaxOverlap, which counts
 * plays per clip, and Update clears those counts once a short quiet window passes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Audio
{
    public class PegAudioManager : MonoBehaviour
    {
        /// <summary>
        /// Pitch added per peg hit; CalculatePitch clamps the result between 1 and _pitchMax.
        /// </summary>
        [SerializeField] private float _pegAudioPitchUpAmount = 0.1f;
        [SerializeField] private float _pitchMax =2.5f;
        
        [SerializeField] PegSfx _pegSfx;
        [SerializeField] PegSlimeSfx _pegSlimeSfx;
        [SerializeField] AudioClip _wallbounceSfx;
        [SerializeField] AudioClip _bombExplosionSfx;
        [SerializeField] AudioSource _pegAudioSource;
        [SerializeField] AudioSource _sfxAudioSource;
        
        /// <summary>
        /// Looked up on the same GameObject in OnEnable; when none is found, pitch falls back to
        /// localPegCount.
        /// </summary>
        private BattleController _battleController;
        
        private int localPegCount = 0;
        
        /// <summary>
        /// Counts down in Update and is reset to the full window by every capped play, so the
        /// counts persist for as long as any capped clip keeps firing.
        /// </summary>
        private float recentlyPlayedSFXTimer;
        private const float RECENTLY_PLAYED_SFX_TIMER_LENGTH = 0.2f;
        private Dictionary<AudioClip, int> recentlyPlayedSFX = new();
        private const int MAX_SIMULTANIOUS_SFX_INSTANCES = 4;

        void OnEnable()
        {
            if (_battleController == null)
            {
                _battleController = GetComponent<BattleController>();
            }
            Peg.OnPegAudioRequest += OnPegDestroyed;
            Peg.OnSlimedPegAudioRequest += OnSlimedPegHit;
            Battle.PegBehaviour.PegCoinOverlay.OnCoinCollected += OnCoinCollected;
            PachinkoBall.OnPachinkoWallBounceAudio += PlayWallBounce;
            Battle.Attacks.BombLob.OnBombExplosionPoint += PlayBombExplosion;
            BattleController.onCriticalHitActivated += OnCritActivated;
        }

        void OnDisable()
        {
            Peg.OnPegAudioRequest -= OnPegDestroyed;
            Peg.OnSlimedPegAudioRequest -= OnSlimedPegHit;
            Battle.PegBehaviour.PegCoinOverlay.OnCoinCollected -= OnCoinCollected;
            PachinkoBall.OnPachinkoWallBounceAudio -= PlayWallBounce;
            Battle.Attacks.BombLob.OnBombExplosionPoint -= PlayBombExplosion;
            BattleController.onCriticalHitActivated -= OnCritActivated;
        }

        private void Update()
        {
            if (recentlyPlayedSFXTimer > 0)
            {
                recentlyPlayedSFXTimer -= Time.deltaTime;
                if (recentlyPlayedSFXTimer <= 0)
                {
                    // Reached only after 0.2 seconds pass with no capped play of any clip.
                    recentlyPlayedSFX.Clear();
                }
            }
        }

        private void playAudioClipWithMaxOverlap(AudioClip audioClip, float volume = 1f)
        {
            // The count is raised even when playback is skipped below. With the cap of 4, the
            // fifth and later plays of one clip inside the window are silent.
            if (!recentlyPlayedSFX.ContainsKey(audioClip))
            {
                recentlyPlayedSFX[audioClip] = 1;
            }
            else
            {
                recentlyPlayedSFX[audioClip]++;
            }

            recentlyPlayedSFXTimer = RECENTLY_PLAYED_SFX_TIMER_LENGTH;

            if (recentlyPlayedSFX[audioClip] <= MAX_SIMULTANIOUS_SFX_INSTANCES)
            {
                _sfxAudioSource.PlayOneShot(audioClip, volume);
            }
        }

        void OnPegDestroyed(Peg.PegType pegType)
        {
            // If PegAudioManager has its own reference to the BattleController for calculate its own peg count
            // then it's being used in the pop defense tutorial battle.  The reason we do this and not simply use
            // BattleController.NumPegsHit for this battle is because the tutorial automatically instantiates
            // a bunch of pegs instantly that all have their OnSpawn() method called at the same time,
            // which messes with calculatePitch()
            
            if (_battleController == null)
            {
               localPegCount += 1;
            }
            
            // Peg types not listed in this switch play no sound.
            switch (pegType)
            {
                case (Peg.PegType.REGULAR):
                case (Peg.PegType.DELAYED_DEATH):
                    // The pitch is set on the source before PlayOneShot so the new clip plays at
                    // the raised value.
                    _pegAudioSource.pitch = CalculatePitch();
                    _pegAudioSource.PlayOneShot(_pegSfx.GetAudioClip(pegType));
                    break;
                case (Peg.PegType.RESET):
                    playAudioClipWithMaxOverlap(_pegSfx.GetAudioClip(pegType));
                    break;
                case (Peg.PegType.BOUNCER):
                    _sfxAudioSource.PlayOneShot(_pegSfx.GetAudioClip(pegType));
                    break;
            }
        }

        void OnSlimedPegHit(Peg.SlimeType slimeType)
        {
            if (_pegSlimeSfx != null)
            {
                // Only HealSlime has a sound here; other slime types, and a missing _pegSlimeSfx,
                // stay silent.
                if (slimeType == Peg.SlimeType.HealSlime)
                {
                    playAudioClipWithMaxOverlap(_pegSlimeSfx.GetAudioClip(slimeType));
                }
            }
            
        }

        void OnCoinCollected(Vector3 pos)
        {
            _sfxAudioSource.PlayOneShot(_pegSfx.GetCoinCollectedClip());
        }

        void OnCritActivated()
        {
            // Crit activation reuses the CRIT peg type entry of the peg sound set.
            _sfxAudioSource.PlayOneShot(_pegSfx.GetAudioClip(Peg.PegType.CRIT));
        }

        private void PlayWallBounce(float vol)
        {
            // The volume comes from the wall-bounce event, so the caller decides loudness per
            // bounce.
            _sfxAudioSource.PlayOneShot(_wallbounceSfx, vol);
        }

        private void PlayBombExplosion()
        {
            _sfxAudioSource.PlayOneShot(_bombExplosionSfx);
        }

        float CalculatePitch()
        {
            if (_battleController != null)
            {
                // For example, with 0.1 per peg and 5 pegs hit the pitch is 1 + 0.5 = 1.5; 20 pegs
                // would give 3.0, which is clamped to the 2.5 default maximum.
                return Mathf.Clamp(1f + (_pegAudioPitchUpAmount * _battleController.NumPegsHit), 1f, _pitchMax);
            }
            
            return Mathf.Clamp(1f + (_pegAudioPitchUpAmount * localPegCount), 1f, _pitchMax);
        }
    }
}
