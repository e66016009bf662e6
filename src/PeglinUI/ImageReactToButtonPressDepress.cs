/*
 * Moves an Image up or down by 0.05 world units in response to button events: Select and Depress
 * raise it, while Deselect and Press lower it. Each call is relative to the current position, so
 * calls need to come in matching pairs or the image drifts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI {
    [RequireComponent(typeof(Image))]
    public class ImageReactToButtonPressDepress : MonoBehaviour {
        private Image _image;

        private void Awake() {
            _image = GetComponent<Image>();
        }

        // Visual adjustments for the image on press/depress of the button
        public void Select() {
            // World position is used, so the shift is in world units whatever the canvas scale.
            Vector3 position = _image.rectTransform.position;
            _image.rectTransform.position = new Vector3(position.x, position.y + 0.05f, position.z);
        }

        public void Deselect() {
            Vector3 position = _image.rectTransform.position;
            _image.rectTransform.position = new Vector3(position.x, position.y - 0.05f, position.z);
        }

        public void Press() {
            Vector3 position = _image.rectTransform.position;
            _image.rectTransform.position = new Vector3(position.x, position.y - 0.05f, position.z);
        }

        public void Depress() {
            Vector3 position = _image.rectTransform.position;
            _image.rectTransform.position = new Vector3(position.x, position.y + 0.05f, position.z);
        }
    }
}
