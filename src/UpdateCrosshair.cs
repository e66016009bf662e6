/*
 * Shows the crosshair sprite only while the PachinkoBall on the parent object reports it is
 * aiming; the parent must carry that component.
 */
using UnityEngine;

public class UpdateCrosshair : MonoBehaviour
{
    private float _initialDistance = 2.5f;

    private PachinkoBall _fireball;
    private SpriteRenderer _renderer;

    void Start()
    {
        _initialDistance = transform.localPosition.x;
        _fireball = (transform.parent).GetComponent<PachinkoBall>();
        _renderer = GetComponent<SpriteRenderer>();
    }
    
    void Update()
    {
        if (_fireball.IsAiming())
            _renderer.enabled = true;
        else
            _renderer.enabled = false;
    }
}
