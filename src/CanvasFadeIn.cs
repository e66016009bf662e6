using UnityEngine;
using DG.Tweening;
public class CanvasFadeIn : MonoBehaviour
{
    public float fadeTime = 0.7f;

    void OnEnable()
    {
        // Every enable fades in from fully clear.
        GetComponent<CanvasGroup>().DOFade(1, fadeTime).From(0);
    }
}
