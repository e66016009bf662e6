/*
 * Audio asset for slime sounds; the slime type is ignored and the heal clip is always returned.
 */
using UnityEngine;
	
[CreateAssetMenuAttribute(menuName = "Audio/Peg Slime Sfx")]
public class PegSlimeSfx : ScriptableObject
{
    public AudioClip HealSlimeSfx;
    
    public AudioClip GetAudioClip(Peg.SlimeType slimeType)
    {
        return HealSlimeSfx;
    }

}
