/*
 * Shows a modal prompt: either a question with yes and no buttons, each running its own callback,
 * or a notice dismissed with the yes button alone. Awake finds the scene's input event system,
 * which Choice later uses to put controller focus on the yes button. Each call clears and rebinds
 * the button listeners, so only the latest callbacks fire, and ClosePanel always runs first.
 */
using PeglinUI.ControllerSupport;
using Rewired.Integration.UnityUI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class ModalPanel : MonoBehaviour
{
    [SerializeField]
    private Button _yesButton;

    [SerializeField]
    private Button _noButton;

    [SerializeField]
    private TextMeshProUGUI _questionText;

    private RewiredEventSystem _rewiredEventSystem;
    private ControllerMenuHookup _controllerMenuHookup;

    private void Awake()
    {
        // An object tagged "InputSystem" with a RewiredEventSystem must exist when Awake runs.
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();
        _controllerMenuHookup = _rewiredEventSystem.GetComponent<ControllerMenuHookup>();
    }

    public void Choice(string question, UnityEngine.Events.UnityAction yesCallback, UnityEngine.Events.UnityAction noCallback)
    {
        gameObject.SetActive(true);
        _questionText.text = question;

        _yesButton.gameObject.SetActive(true);
        _noButton.gameObject.SetActive(true);

        // Clearing stops earlier Choice or Notify calls from stacking callbacks.
        _yesButton.onClick.RemoveAllListeners();
        // The panel closes before yesCallback runs, so the callback can open a new dialog.
        _yesButton.onClick.AddListener(ClosePanel);
        _yesButton.onClick.AddListener(yesCallback);

        _controllerMenuHookup.LastSelected = _yesButton.gameObject;

        // Focus and highlight move to yes only for controller input, so pointer users see no
        // preselected button.
        if (!ControllerInputManager.IsPointerBased)
        {
            _rewiredEventSystem.SetSelectedGameObject(_yesButton.gameObject);

            var highligher = _yesButton.GetComponent<ButtonHandleHover>();
            if (highligher != null)
            {
                highligher.Highlight();
            }
        }

        _noButton.onClick.RemoveAllListeners();
        _noButton.onClick.AddListener(ClosePanel);
        _noButton.onClick.AddListener(noCallback);

    }

    public void Notify(string notificationText)
    {
        gameObject.SetActive(true);
        _questionText.text = notificationText;

        // The yes button stays as the only way to close, and its listener just closes the panel.
        _noButton.gameObject.SetActive(false);

        _yesButton.onClick.RemoveAllListeners();
        _yesButton.onClick.AddListener(ClosePanel);
    }

    public void ClosePanel()
    {
        gameObject.SetActive(false);
    }
}
