using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades every sprite and UI graphic of the object and its children out together, and removes the
/// object once the fade is done when asked to.
/// </summary>
public class FadeInOut : MonoBehaviour
{
    [SerializeField] private float _fadeTime = 0.4f;

    public void FadeOut(bool destroyOnComplete)
    {
        Sequence fade = DOTween.Sequence();
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
        {
            fade.Insert(0f, spriteRenderer.DOFade(0f, _fadeTime));
        }
        foreach (Graphic graphic in GetComponentsInChildren<Graphic>())
        {
            fade.Insert(0f, graphic.DOFade(0f, _fadeTime));
        }

        if (destroyOnComplete)
        {
            fade.InsertCallback(_fadeTime, () => Destroy(gameObject));
        }
        fade.Play();
    }
}
