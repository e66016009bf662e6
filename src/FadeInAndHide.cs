/*
 * On start, enables the Image, fades its alpha from 1 to 0 over fadeTime, then disables the Image
 * once the fade completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadeInAndHide : MonoBehaviour
{
    public float fadeTime = .5f;
    
    private Image _image;
    
    void Start()
    {
        _image = GetComponent<Image>();
        _image.enabled = true;
        _image.DOFade(0, fadeTime).From(1).onComplete += HideSelf;
    }

    private void HideSelf()
    {
        _image.enabled = false;
    }
}
