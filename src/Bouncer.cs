/*
 * Each time the object is enabled, it switches its circle collider to the bouncy material, but
 * only if the relic manager reports the bouncy walls relic was used.
 */
using UnityEngine;
using Relics;

public class Bouncer : MonoBehaviour
{
    [SerializeField] RelicManager _relicManager;

    public PhysicsMaterial2D bouncyMaterial;
    CircleCollider2D _circleCollider;

    private void Awake()
    {
        // The collider is cached in Awake, which runs before OnEnable, so OnEnable finds it
        // already set.
        _circleCollider = GetComponent<CircleCollider2D>();
    }

    void OnEnable()
    {
        if (_relicManager.AttemptUseRelic(RelicEffect.BOUNCY_WALLS_AND_BOUNCERS))
        {
            _circleCollider.sharedMaterial = bouncyMaterial;
        }
    }
}
