/*
 * On enable, gives the board's wall tilemap collider a bouncy material if the bouncy walls relic
 * is used. Awake logs a warning for each reference left unset.
 */
using UnityEngine;
using Relics;
using UnityEngine.Tilemaps;

public class PegBoardFrame : MonoBehaviour
{
    [SerializeField] RelicManager _relicManager;

    public TilemapCollider2D wallsCollider;
    public PhysicsMaterial2D bouncyMaterial;

    private void Awake()
    {
        // Missing references are reported once in Awake, while OnEnable checks them again on every
        // enable.
        if (_relicManager == null) { Debug.LogWarning("Peg board frame does not have _relicManager refrence set."); }
        if (wallsCollider == null) { Debug.LogWarning("Peg board frame does not have wallsCollider refrence set."); }
        if (bouncyMaterial == null) { Debug.LogWarning("Peg board frame does not have bouncyMaterial refrence set."); }

    }

    void OnEnable()
    {
        // If any reference is missing, the method returns before AttemptUseRelic is called, so no
        // relic use is attempted.
        if (_relicManager == null || wallsCollider == null || bouncyMaterial == null) { return; }

        if (_relicManager.AttemptUseRelic(RelicEffect.BOUNCY_WALLS_AND_BOUNCERS))
        {
            wallsCollider.sharedMaterial = bouncyMaterial;
        }
    }
    
}
