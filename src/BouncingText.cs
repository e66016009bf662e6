/*
 * Moves floating text along a random arc to one side of where it started, then shrinks and fades
 * it with DOTween. Every tween is recorded so that all of them can be killed when the object is
 * disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BouncingText : FloatingText
{
    [SerializeField] float _maxHeight = 1f;
    [SerializeField] float _maxWidth = 2f;
    [SerializeField] float _minWidth = 0.5f;
    [SerializeField] float _endScale = 0.4f;
    [SerializeField] float _fadeDurationDelay = 0.5f;
    [SerializeField] float _fadeDuration = 0.7f;
      

    List<Tween> _tweens = new List<Tween>();

    protected override void Move()
    {
        float xDisplacement = UnityEngine.Random.Range(-_maxWidth, _maxWidth);

        // Keeps the sideways distance away from zero. With min 0.5 and max 2, a roll of 0.2
        // becomes 0.5 and a roll of -0.1 becomes -0.5.
        xDisplacement = xDisplacement >= 0 ? 
                        Mathf.Clamp(xDisplacement, _minWidth, _maxWidth) : 
                        Mathf.Clamp(xDisplacement, -_maxWidth, -_minWidth);

        float yDisplacement = UnityEngine.Random.Range(_maxHeight * 0.5f, _maxHeight);

        Vector2 startPos = (Vector2)transform.position;
        Vector2 midPos = startPos + new Vector2(xDisplacement / 2, yDisplacement);
        Vector2 endPos = startPos + new Vector2(xDisplacement, 0);

        // The curve rises through the midpoint and lands back at the start height. It lasts
        // timeToFade from the base class, and its completion calls DieOrDeactivate.
        var bounceTween = transform.DOPath(new Vector3[] { startPos, midPos, endPos }, timeToFade, PathType.CatmullRom, PathMode.Sidescroller2D);
        bounceTween.onComplete += DieOrDeactivate;
        _tweens.Add(bounceTween);
        _tweens.Add(transform.DOScale(_endScale, 2f));
        _tweens.Add(_text.DOFade(0, _fadeDuration).SetDelay(_fadeDurationDelay));
    }

    private void OnDisable()
    {
        // Killing without completing means a path cut short by disabling does not run its
        // onComplete.
        foreach (var tween in _tweens)
        {
            if (tween != null)
            {
                tween.Kill(false);
            }
        }
    }
}
