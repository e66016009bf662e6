/*
 * Cycles through the localization languages with the arrow buttons, or with horizontal controller
 * input while this object is selected. Each step applies the language at once to the localization
 * manager and the settings, then raises OnLanguageChangeAction. The language list is built on the
 * first enable: all languages, sorted, minus blockedLanguages. A warning is shown for any language
 * not in completedLanguages.
 */
using I2.Loc;
using PeglinUI;
using Rewired;
using Rewired.Integration.UnityUI;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace PeglinUI
{
    public class LanguageSelect : MonoBehaviour
    {
        public delegate void LanguageChangeAction();
        public static LanguageChangeAction OnLanguageChangeAction;

        public GameObject warningText;
        private List<string> _languages;
        private int _currentLanguage;
        public TMP_Text languageText;

        public List<string> completedLanguages = new List<string> { "English" };
        public Button leftArrow;
        public Button rightArrow;

        [Tooltip("Languages that exist in our sheet, but might have blocking issues in one form or another.")]
        public List<string> blockedLanguages;

        private bool _inputLock;
        
        // Controller support:
        private EventSystem _eventSystem;
        private Player _player;

        private void OnEnable()
        {
            if (_eventSystem == null)
            {
                _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
            }

            if (_player == null)
            {
                _player = ReInput.players.GetPlayer(0);
            }
            
            // Built once and kept across later enables. The list is sorted with the default string
            // comparer before blocked entries are removed.
            if (_languages == null)
            {
                _languages = LocalizationManager.GetAllLanguages();
                _languages.Sort();
                foreach (var language in blockedLanguages)
                {
                    _languages.Remove(language);
                }
            }
            
            // If the current language is blocked or absent, IndexOf returns -1 and the first entry
            // is used. UpdateLanguage then applies it, so opening this menu can change the
            // language.
            _currentLanguage = _languages.IndexOf(LocalizationManager.CurrentLanguage);
            if (_currentLanguage < 0)
            {
                _currentLanguage = 0;
            }

            UpdateLanguage();
            
            // Listeners are added on each enable and removed in OnDisable, so repeated enables do
            // not stack them.
            leftArrow.onClick.AddListener(PrevLanguage);
            rightArrow.onClick.AddListener(NextLanguage);
        }

        private void OnDisable()
        {
            leftArrow.onClick.RemoveListener(PrevLanguage);
            rightArrow.onClick.RemoveListener(NextLanguage);
        }

        private void Update()
        {
            // A 0.05 dead zone filters stick drift. Input is read only while this object is the
            // selected one.
            var horizontal = _player.GetAxis("UIHorizontal");
            // Input for the dpad or stick on controllers:
            if (Mathf.Abs(horizontal) > 0.05f && _eventSystem.currentSelectedGameObject == gameObject)
            {
                // Prevents the slider from spinning off control when the key is held down.
                if (!_inputLock)
                {
                    if (horizontal > 0.05f)
                        NextLanguage();
                    else
                        PrevLanguage();

                    // The lock stays set until the axis returns inside the dead zone, so one push
                    // moves exactly one language.
                    _inputLock = true;
                }
            }
            else
            {
                _inputLock = false;
            }
        }

        public void NextLanguage()
        {
            // Set lang
            _currentLanguage += 1;
            // Wraps forward: with 5 languages, index 4 goes to 0.
            if (_currentLanguage >= _languages.Count)
            {
                _currentLanguage = 0;
            }
            UpdateLanguage();
            
            // Play SFX
            ButtonHandleHover.OnUIButtonHover?.Invoke(ButtonHoverSfx.SettingsValueChange);
        }

        public void PrevLanguage()
        {
            // Set lang
            _currentLanguage -= 1;
            if (_currentLanguage < 0)
            {
                // Wraps backward: index 0 goes to Count - 1.
                _currentLanguage = _languages.Count - 1;
            }
            UpdateLanguage();

            // Play SFX
            ButtonHandleHover.OnUIButtonHover?.Invoke(ButtonHoverSfx.SettingsValueChange);
        }

        public void UpdateLanguage()
        {
            // Indexes the list directly, so it needs at least one language left after blocking.
            languageText.text = _languages[_currentLanguage];
            LocalizationManager.SetLanguageAndCode(_languages[_currentLanguage], LocalizationManager.GetLanguageCode(_languages[_currentLanguage]));
            SettingsManager.Instance.Language = _languages[_currentLanguage];
            warningText.gameObject.SetActive(!completedLanguages.Contains(_languages[_currentLanguage]));
            OnLanguageChangeAction?.Invoke();
        }
    }
}
