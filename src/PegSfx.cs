/*
 * Audio asset that maps peg types to hit clips and picks random coin-collection clips.
 */
using UnityEngine;
	
[CreateAssetMenuAttribute(menuName = "Audio/Peg Sfx")]
public class PegSfx : ScriptableObject
{
    public AudioClip RegularPegSfx;
    public AudioClip CritPegSfx;
    public AudioClip ResetPegSfx;
    public AudioClip BouncerSfx;
    public AudioClip BombBeforeExplosionSfx;
    public AudioClip BombExplosionSfx;
    public AudioClip[] CoinCollectedClips;

    /// <summary>
    /// Only the regular, crit, reset and bouncer types have cases; any other type gets the regular
    /// clip, and the bomb clips are never returned here.
    /// </summary>
    public AudioClip GetAudioClip(Peg.PegType type)
    {
        switch (type)
        {
            case Peg.PegType.REGULAR: return RegularPegSfx;
            case Peg.PegType.CRIT: return CritPegSfx;
            case Peg.PegType.RESET: return ResetPegSfx;
            case Peg.PegType.BOUNCER: return BouncerSfx;
            default: return RegularPegSfx;
        }
    }

    public AudioClip GetCoinCollectedClip()
    {
        return CoinCollectedClips[Random.Range(0, CoinCollectedClips.Length)];
    }
}
