/*
 * Moves a label while its parent button is held. Awake hooks Press and Depress to the parent
 * ButtonDownUpHandler's pointer-down and pointer-up events. Each call adds yAmount to the text's
 * top margin or removes it, so the calls must alternate for the text to return to its resting
 * place.
 */
using TMPro;
using UnityEngine;

namespace PeglinUI
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextReactToButtonPressDepress : MonoBehaviour
    {
        private TextMeshProUGUI _text;
        public float yAmount = 5f;
        private UIUtils.ButtonDownUpHandler _handler;
        private void Awake()
        {
            _text = GetComponent<TextMeshProUGUI>();
            _handler = GetComponentInParent<UIUtils.ButtonDownUpHandler>();
            _handler.onPointerDown.AddListener(Press);
            _handler.onPointerUp.AddListener(Depress);
        }

        private void OnDestroy()
        {
           _handler.onPointerDown.RemoveAllListeners();
           _handler.onPointerUp.RemoveAllListeners();

        }

        public void Press(){
            _text.margin = new Vector4(_text.margin.x, _text.margin.y + yAmount, _text.margin.z, _text.margin.w);
        }

        public void Depress(){
            _text.margin = new Vector4(_text.margin.x, _text.margin.y - yAmount, _text.margin.z, _text.margin.w);
        }
    } 
}
