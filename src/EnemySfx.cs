/*
 * Audio asset for enemy sounds; each of the three getters picks a uniformly random clip from its
 * own array.
 */
using UnityEngine;
	
[CreateAssetMenuAttribute(menuName = "Audio/Enemy Sfx")]
public class EnemySfx : ScriptableObject
{
    public AudioClip[] DamagedClip;
    public AudioClip[] DeadClips;

    public AudioClip MeleeAttackClip;
    public AudioClip RangedAttackClip;
    public AudioClip[] SpecialClips;


    public AudioClip GetRandomEnemyDamagedClip()
    {
        // Random.Range with ints excludes the upper bound, so indices run from 0 to Length - 1; an
        // empty array throws.
        return DamagedClip[Random.Range(0, DamagedClip.Length)];
    }

    public AudioClip GetRandomEnemyDeadClip()
    {
        return DeadClips[Random.Range(0, DeadClips.Length)];
    }

    public AudioClip GetRandomEnemySpecialClip()
    {
        return SpecialClips[Random.Range(0, SpecialClips.Length)];
    }
}
