/*
 * Audio asset grouping the player's hit, dodge, armour and loot reward clips.
 */
using UnityEngine;
	
[CreateAssetMenuAttribute(menuName = "Audio/Player Sfx")]
public class PlayerSfx : ScriptableObject
{
    public AudioClip PlayerHitSfx;
    public AudioClip PlayerDodgeSfx;

    public AudioClip ArmourBlockSfx;
    public AudioClip ArmourBreakSfx;

    public AudioClip LootRewardSfx;
}
