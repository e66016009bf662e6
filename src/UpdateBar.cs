/*
 * Animates a sprite bar's x scale toward a fraction of the scale captured on enable, smoothing
 * with SmoothDamp over BarLerpTime, and flashes the sprite white for BarFlashTime on each update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpdateBar : MonoBehaviour
{
    public float BarLerpTime = 0.5f;
    public float BarFlashTime = 0.2f;
    private float _initialScale = 1;
    private float _targetScale = 1;
    private float _currentScale = 1;
    private float _scaleMoveVel;
    private Color _initialColour = Color.red;
    private SpriteRenderer _renderer;

    private void OnEnable()
    {
        _initialScale = transform.localScale.x;
        _renderer = GetComponent<SpriteRenderer>();
        _initialColour = _renderer.color;
    }

    private void Update()
    {
        if (_currentScale != _targetScale)
        {
            _currentScale = Mathf.SmoothDamp(_currentScale, _targetScale, ref _scaleMoveVel, BarLerpTime);
            Vector3 newScale = transform.localScale;
            newScale.x = _currentScale;
            transform.localScale = newScale;
        }
    }

    public void UpdateSize(float percent)
    {
        // An initial x scale of 2 and percent 0.25 targets 0.5.
        _targetScale = _initialScale * percent;
        StartCoroutine(FlashWhite());
    }

    IEnumerator FlashWhite()
    {
        _renderer.color = Color.white;
        // Scaled time, so the flash holds while Time.timeScale is 0; overlapping calls each
        // restore the colour when their own wait ends.
        yield return new WaitForSeconds(BarFlashTime);
        _renderer.color = _initialColour;
    }

}
