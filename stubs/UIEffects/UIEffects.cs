// Stand-in for Coffee's UIEffect (Coffee.UIEffects): the effect components that src switches on and off and whose
// factors it sets or tweens. They hold what is set; nothing is drawn.
using UnityEngine;

namespace Coffee.UIEffects
{
    /// <summary>The tone and color effect; each factor is 0..1.</summary>
    public class UIEffect : MonoBehaviour
    {
        [SerializeField] private float _effectFactor = 1f;
        [SerializeField] private float _colorFactor = 1f;

        public float effectFactor
        {
            get => _effectFactor;
            set => _effectFactor = Mathf.Clamp01(value);
        }

        public float colorFactor
        {
            get => _colorFactor;
            set => _colorFactor = Mathf.Clamp01(value);
        }
    }

    public class UIShiny : MonoBehaviour
    {
    }

    public class UIShadow : MonoBehaviour
    {
    }

    public class UIFlip : MonoBehaviour
    {
    }

    public class UIHsvModifier : MonoBehaviour
    {
    }
}
