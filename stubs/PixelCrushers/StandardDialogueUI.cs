// Stand-in for the Dialogue System's standard UI (PixelCrushers.DialogueSystem: StandardDialogueUI,
// StandardUIResponseButton, and the Wrappers' StandardUIResponseButton): the line goes into a TMP text, and each
// response gets a copy of the button template, named "Response1", "Response2" ... beside it, whose click chooses it.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PixelCrushers.DialogueSystem
{
    public class StandardDialogueUI : MonoBehaviour
    {
        public TMP_Text subtitleText;
        public TMP_Text speakerNameText;
        /// <summary>Copied under its own parent for each response; the template itself stays hidden.</summary>
        public StandardUIResponseButton buttonTemplate;

        private readonly List<GameObject> _buttons = new List<GameObject>();

        public virtual void ShowSubtitle(Subtitle subtitle)
        {
            if (subtitleText != null)
            {
                subtitleText.text = subtitle.formattedText.text;
            }
            if (speakerNameText != null)
            {
                speakerNameText.text = subtitle.speakerInfo.Name;
            }
        }

        public virtual void ShowResponses(Subtitle subtitle, Response[] responses, float timeout)
        {
            HideResponses();
            if (buttonTemplate == null)
            {
                return;
            }
            buttonTemplate.gameObject.SetActive(false);
            for (int i = 0; i < responses.Length; i++)
            {
                GameObject copy = Instantiate(buttonTemplate.gameObject, buttonTemplate.transform.parent);
                copy.name = "Response" + (i + 1);
                copy.SetActive(true);
                copy.GetComponent<StandardUIResponseButton>().SetResponse(responses[i], transform);
                _buttons.Add(copy);
            }
        }

        /// <summary>The response buttons are hidden at once (so their names are free) and destroyed at the end of the frame.</summary>
        public virtual void HideResponses()
        {
            foreach (GameObject button in _buttons)
            {
                if (button != null)
                {
                    button.SetActive(false);
                    Destroy(button);
                }
            }
            _buttons.Clear();
        }

        public virtual void Close()
        {
            HideResponses();
            if (subtitleText != null)
            {
                subtitleText.text = "";
            }
            if (speakerNameText != null)
            {
                speakerNameText.text = "";
            }
        }
    }

    public class StandardUIResponseButton : MonoBehaviour
    {
        public Button button;
        public TMP_Text label;

        public Response response { get; set; }

        public Transform target { get; set; }

        public bool isClickable
        {
            get => button != null && button.interactable;
            set
            {
                if (button != null)
                {
                    button.interactable = value;
                }
            }
        }

        public string text
        {
            get => label != null ? label.text : "";
            set
            {
                if (label != null)
                {
                    label.text = value;
                }
            }
        }

        protected virtual void Awake()
        {
            if (button == null)
            {
                button = GetComponent<Button>();
            }
            if (label == null)
            {
                label = GetComponentInChildren<TMP_Text>(true);
            }
            if (button != null)
            {
                button.onClick.AddListener(OnClick);
            }
        }

        internal void SetResponse(Response value, Transform menu)
        {
            response = value;
            target = menu;
            text = value.formattedText.text;
            isClickable = value.enabled;
        }

        /// <summary>Chooses this button's response in the active conversation.</summary>
        public virtual void OnClick()
        {
            // In this stub the click skips target (the menu transform that SetResponse stores) and
            // hands the response straight to the DialogueManager's conversation controller, unlike
            // the library's button, which sends OnClick with the response to its target. A null
            // response or no DialogueManager instance makes the click do nothing.
            if (response != null && DialogueManager.hasInstance)
            {
                DialogueManager.instance.conversationController.SelectResponse(new SelectedResponseEventArgs(response));
            }
        }
    }
}

namespace PixelCrushers.DialogueSystem.Wrappers
{
    public class StandardUIResponseButton : PixelCrushers.DialogueSystem.StandardUIResponseButton
    {
    }
}
