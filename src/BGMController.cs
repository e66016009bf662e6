/*
 * Keeps one persistent background-music player across scenes and routes map, battle, menu and
 * jingle tracks through three audio sources. The first instance becomes the static instance and
 * survives scene loads. Any later copy in a new scene hands its track to that instance and
 * destroys itself. Track changes run as coroutines that fade the BGMVolume mixer parameter down,
 * pause or stop one source, start or resume another, then fade back up. _audioQueuedUp is set by
 * each map or battle request and read by CrossFade to decide whether a delayed unpause still
 * applies.
 */
using System.Collections;
using System.Collections.Generic;
using Map;
using PeglinUtils;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class BGMController : MonoBehaviour
{
    public bool pauseAndResumeBattleTracks;
    [Tooltip("This was an experiment that didn't work out too well. Maybe it just needs some work but hiding behind flag for now.")]
    public bool pauseAndResumeMapTracks = true;
    public bool forceOverride;
    
    
    public static BGMController instance;
    public AudioClip mainMenuAudioClip;
    public AudioClip track;
    public AudioClip victoryTrack;
    public AudioClip defeatTrack;
    public AudioClip shopExitJingle;
    [SerializeField] private AudioMixer _bgmMixer;
    [SerializeField] private AudioMixer _sfxMixer;
    private float _bgmVol = 0.4f;
    private float _sfxVol = 0.4f;
    
    public bool isBattleMusic;
    public AudioSource mapAudioSource;
    public AudioSource battleAudioSource;
    public AudioSource oneTimeJingleAudioSource;
    /// <summary>
    /// Set true by every SetMapAudio or SetBattleAudio call and cleared by CrossFade, so a pending
    /// unpause is dropped when newer music was requested meanwhile.
    /// </summary>
    bool _audioQueuedUp = false;
    
    private float MAX_BGM_VALUE => 1f;
    private float MIN_BGM_VALUE => 0f;

    public float bgmVol {
        get => _bgmVol; 
        set {
            _bgmVol = value;
            // Stores the linear volume and writes Log10(value)*24 to MasterBGMVolume: 0.4 gives
            // about -9.5 and 1 gives 0.
            _bgmMixer.SetFloat("MasterBGMVolume", Mathf.Log10(_bgmVol) * 24f); 
        }
    }
    
    public float sfxVol {
        get => _sfxVol;
        set {
            _sfxVol = value;
            // Same conversion with a factor of 20, so 0.4 maps to about -8.
            _sfxMixer.SetFloat("SFXVolume", Mathf.Log10(_sfxVol) * 20f);
        }
    }

    private void Awake() {
        // Later copies forward their track to the live instance and remove themselves; the
        // instance's flag is cleared first so the call below sets it fresh.
        if (instance != null && instance != this) {
            instance._audioQueuedUp = false;
            // dataToLoad may be null; a missing override, or forceOverride, falls back to this
            // object's own track.
            var audioOverride = StaticGameData.dataToLoad?.GetMusicOverride();
            if (audioOverride == null || forceOverride)
                audioOverride = track;

            if (isBattleMusic) {
                // For the mimic miniboss map data the battle track is left unchanged.
                if(StaticGameData.dataToLoad is Data.MapDataBattle { name: "MimicMinibossMapData" } == false)
                    instance.SetBattleAudio(audioOverride);
                }
            else {
                instance.SetMapAudio(audioOverride);
            }
            Destroy(gameObject);
            return;
        }
        
        if(instance == null) {
            instance = this;
            // Both events start jingles that cross-fade back to the paused map track once they
            // finish.
            BattleController.OnVictoryPlayJingle += () => StartCoroutine(instance.SetVictoryAudio(victoryTrack));
            Scenarios.Shop.ShopManager.OnShopEvent += () => StartCoroutine(instance.SetVictoryAudio(shopExitJingle));
            Object.DontDestroyOnLoad(gameObject);
        }
    }
    
    // Start is called before the first frame update
    void Start()
    {
        bgmVol = PlayerPrefs.GetFloat("BGMVol", _bgmVol);
        sfxVol = PlayerPrefs.GetFloat("SFXVol", _sfxVol);
        // Starts the fade parameter at full level, Log10(1)*24 = 0.
        _bgmMixer.SetFloat("BGMVolume", Mathf.Log10(MAX_BGM_VALUE) * 24f);
        mapAudioSource.clip = track;

        mapAudioSource.Play();
    }

    public void SetMapAudio(AudioClip newTrack) {
        isBattleMusic = false;
        _audioQueuedUp = true;
        // Resumes instead of restarting only when the flag is on and the request is empty or is
        // the clip already loaded.
        var shouldPauseAndResume = pauseAndResumeMapTracks && (newTrack == null || newTrack == mapAudioSource.clip);
        // Requesting the clip that is already playing does nothing, so the track does not restart.
        if(mapAudioSource.isPlaying && mapAudioSource.clip != null && mapAudioSource.clip == newTrack)
            return;
        // Fades out the battle source and stops it, then starts or resumes the map source.
        StartCoroutine(CrossFadeBGM(newTrack, battleAudioSource, mapAudioSource, .25f, .05f, false, shouldPauseAndResume));
    }
    
    
    public void SetBattleAudio(AudioClip newTrack) {
        isBattleMusic = true;
        _audioQueuedUp = true;
        var shouldPauseAndResume = pauseAndResumeBattleTracks && (newTrack == null || newTrack == battleAudioSource.clip);
        // Pauses the map source rather than stopping it, which lets later map requests and the
        // victory jingle resume it where it left off.
        StartCoroutine(CrossFadeBGM(newTrack, mapAudioSource, battleAudioSource, .25f, .05f, true, shouldPauseAndResume));
    }
    
    public void SetMainMenuAudioClip(AudioClip clip)
    {
        // One source is both ends, so the menu clip replaces the current one and plays from the
        // start.
        StartCoroutine(CrossFadeBGM(clip, mapAudioSource, mapAudioSource, 0.25f, 0.25f, false, false));
    }

    public void SetDefeatAudio() {
        if (battleAudioSource.isPlaying)
        {
            // Fades the battle source out over 0.5 s while the defeat jingle starts at once on its
            // own source.
            StartCoroutine(FadeOut(battleAudioSource, 0.5f, 0f));
        }
        oneTimeJingleAudioSource.clip = defeatTrack;
        oneTimeJingleAudioSource.Play();
    }
    
    // Plays a victory jingle, then goes back to map music
    IEnumerator SetVictoryAudio(AudioClip newTrack) {
        StartCoroutine(CrossFadeBGM(newTrack, battleAudioSource, oneTimeJingleAudioSource, .5f,.1f, true, false));
        float timer = 0;
        // Counts unscaled time so the wait lasts the clip's real length even if Time.timeScale
        // changes.
        while (timer < newTrack.length) {
            timer += Time.unscaledDeltaTime;
            yield return WaitObjectAllocator.waitForEndOfFrame;
        }
        // unpauseTo true resumes the map clip paused by SetBattleAudio instead of restarting it.
        StartCoroutine(CrossFadeBGM(mapAudioSource.clip, oneTimeJingleAudioSource, mapAudioSource, 0.25f, 0.25f, false, true));
    }
    
    IEnumerator SetOneshotAudio(AudioClip newTrack, AudioSource fromSource, AudioSource toSource) {
        if (fromSource.isPlaying) {
            StartCoroutine(FadeOut(fromSource, 0.5f, 0));
        }
        // Gives the fade-out its 0.5 s before the jingle starts.
        yield return new WaitForSecondsRealtime(0.5f);
        oneTimeJingleAudioSource.clip = newTrack;
        oneTimeJingleAudioSource.Play();
        StartCoroutine(CrossFade(fromSource, toSource, newTrack.length));
    }
    
    IEnumerator CrossFade(AudioSource from, AudioSource to, float time) {
        yield return new WaitForSecondsRealtime(time);
        // Resumes only if no new map or battle music was requested during the wait; otherwise the
        // flag is consumed.
        if (!_audioQueuedUp) {
            to.UnPause();
        } else {
            _audioQueuedUp = false;
        }
    }

    IEnumerator CrossFadeBGM(AudioClip newTrack, AudioSource fromAudioSource, AudioSource toAudioSource, float fromDuration, float toDuration, bool pauseFrom, bool unpauseTo) {
        // Get the current value of the volume
        float currentTime = 0;
        _bgmMixer.GetFloat("BGMVolume", out float currentVol);
        // Converts the stored parameter back to a linear gain.
        currentVol = Mathf.Pow(10, currentVol / 20);
        // The target value to reach
        float targetValue = Mathf.Clamp(MIN_BGM_VALUE, 0.0001f, 1f);
        // Count the timer
        while (currentTime < fromDuration) {
            currentTime += Time.deltaTime;

            // Lerp value to target
            float newVal = Mathf.Lerp(currentVol, targetValue, currentTime / fromDuration);
            _bgmMixer.SetFloat("BGMVolume", Mathf.Log10(newVal) * 24f);
            yield return null;
        }
        
        // Cut off the track to play the next one now
        if(pauseFrom)
            fromAudioSource.Pause();
        else
            fromAudioSource.Stop();
        toAudioSource.clip = newTrack;
        if(unpauseTo)
            toAudioSource.UnPause();
        else
            toAudioSource.Play();
        

        // RESET TIMER
        currentTime = 0;
        // The loop runs for fromDuration but Lerp uses toDuration and clamps t, so with 0.25 and
        // 0.05 the level reaches full after about 0.05 s and holds there.
        while (currentTime < fromDuration) {
            currentTime += Time.deltaTime;

            // Lerp value to target
            float newVal = Mathf.Lerp(0, MAX_BGM_VALUE, currentTime / toDuration);
            _bgmMixer.SetFloat("BGMVolume", Mathf.Log10(newVal) * 24f);
            yield return null;
        }
    }
    
    public IEnumerator FadeOut(AudioSource source, float duration, float targetVolume) {
        float currentTime = 0;
        float start = source.volume;
        while (currentTime < duration) {
            // Steps by Time.fixedDeltaTime on every rendered frame, so the fade's real length
            // depends on frame rate relative to the fixed step.
            currentTime += Time.fixedDeltaTime;
            source.volume = Mathf.Lerp(start, targetVolume, currentTime / duration);
            yield return null;
        }
        // Pauses at the end and restores the starting volume so the next Play or UnPause is not
        // silent.
        source.Pause();
        source.volume = start;
    }

    public IEnumerator WaitAndPlayMapMusic(AudioClip mapAudio) {
        // Polls each frame until the jingle ends, then waits 0.5 s of real time before switching
        // to the map track.
        while (oneTimeJingleAudioSource.isPlaying) {
            yield return null;
        }
        yield return new WaitForSecondsRealtime(0.5f); 
        SetMapAudio(mapAudio);
    }
}
