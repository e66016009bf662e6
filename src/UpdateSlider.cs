using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Moves a health bar's slider smoothly to a fraction of full health, and can preview the part
/// of the bar that self damage would take: a second slider behind the bar keeps the current
/// health while the bar shows what would be left.
/// </summary>
public class UpdateSlider : MonoBehaviour
{
    [SerializeField] private Slider _slider;
    [SerializeField] private float _lerpTime = 0.5f;

    [Header("Self Damage Preview")]
    [SerializeField] private Slider _selfDamagePreviewSlider;
    [SerializeField] private Image _selfDamagePreviewFill;
    [SerializeField] private Color _selfDamagePreviewColor = Color.yellow;
    [SerializeField] private Color _lethalSelfDamagePreviewColor = Color.red;

    private float _currentSize = 1f;

    private void Awake()
    {
        if (_slider == null)
        {
            _slider = GetComponent<Slider>();
        }

        _currentSize = _slider.value;
    }

    public void UpdateSize(float percent)
    {
        _currentSize = percent;
        _slider.DOKill();
        _slider.DOValue(percent, _lerpTime);
    }

    /// <summary>
    /// Lethal self damage shows the preview in its own colour. The bar returns to the current
    /// health when the preview is hidden.
    /// </summary>
    public void ShowSelfDamagePreview(float selfDamage, float maxHealth, bool lethal)
    {
        if (_selfDamagePreviewSlider != null)
        {
            _selfDamagePreviewSlider.gameObject.SetActive(true);
            _selfDamagePreviewSlider.SetValueWithoutNotify(_currentSize);
        }

        if (_selfDamagePreviewFill != null)
        {
            _selfDamagePreviewFill.color = lethal ? _lethalSelfDamagePreviewColor : _selfDamagePreviewColor;
        }

        float sizeLeft = maxHealth > 0 ? _currentSize - selfDamage / maxHealth : 0f;
        _slider.DOKill();
        _slider.SetValueWithoutNotify(Mathf.Max(sizeLeft, 0f));
    }

    public void HideSelfDamagePreview()
    {
        if (_selfDamagePreviewSlider != null)
        {
            _selfDamagePreviewSlider.gameObject.SetActive(false);
        }

        _slider.DOKill();
        _slider.SetValueWithoutNotify(_currentSize);
    }
}
