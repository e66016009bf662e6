/*
 * While the parent ball is aiming, the projection indicator's material is scrolled and its
 * renderer is shown. At any other time the renderer is hidden.
 */
using UnityEngine;
public class AimProjector : MonoBehaviour
{
    public float minLerp;

    public float maxLerp = 1;

    [SerializeField]
    private Transform _projectionIndicator;

    private Renderer _renderer;
    private Material _scrollingMaterial;
    private PachinkoBall _ball;

    private void Start()
    {
        _renderer = _projectionIndicator.gameObject.GetComponent<Renderer>();
        // Renderer.material returns this renderer's own material instance, so the scrolling does
        // not change other objects that share the material.
        _scrollingMaterial = _renderer.material;
        _ball = GetComponentInParent<PachinkoBall>();

        //Enable the trajectory renderer during battle once it's been initialized.
        _renderer.enabled = false;
    }

    public void Initialize(LineRenderer lineRenderer)
    {
        // After this call, showing and hiding act on the given line renderer, while the scrolling
        // still acts on the indicator's material.
        _renderer = lineRenderer;
    }

    private void Update()
    {
        if (_ball.IsAiming())
        {
            // The offset is minus Time.time wrapped to maxLerp on both axes: with maxLerp 1 and
            // time 2.3 it is (-0.3, -0.3).
            _scrollingMaterial.mainTextureOffset = -(Vector2.one * Mathf.Repeat(Time.time, maxLerp));
            if (!_renderer.enabled)
            {
                _renderer.enabled = true;
            }
        }
        else
        {
            _renderer.enabled = false;
        }
    }
}
