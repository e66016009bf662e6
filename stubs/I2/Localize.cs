// Stand-in for I2 Localization's Localize: a component that sets its TMP or UI text from its term's translation,
// with the {[NAME]} parameters applied, whenever it is enabled, its term changes or the language changes.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        /// <summary>The last translation made by a Localize component, as I2 exposes it to the callbacks.</summary>
        public static string MainTranslation;

        public string mTerm = string.Empty;
        public bool AllowParameters = true;
        public bool AllowLocalizedParameters = true;
        public bool AlwaysForceLocalize;

        /// <summary>Invoked after each localization, once the text holds the new translation.</summary>
        public UnityEvent LocalizeEvent = new UnityEvent();

        [NonSerialized] public string FinalTerm;
        [NonSerialized] public string LastLocalizedLanguage;

        /// <summary>Setting the term localizes the text at once.</summary>
        public string Term
        {
            get => mTerm;
            set => SetTerm(value);
        }

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary))
            {
                mTerm = primary;
            }
            OnLocalize(true);
        }

        private void OnEnable()
        {
            OnLocalize();
        }

        /// <summary>
        /// Sets the text from the term's translation (the term itself when it has none; with no term, the text is
        /// its own term, kept from then on). Unless forced, an inactive component, or one already localized in the
        /// current language, is left as it is.
        /// </summary>
        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || gameObject == null || !gameObject.activeInHierarchy))
            {
                return;
            }
            string language = LocalizationManager.CurrentLanguage;
            if (!Force && !AlwaysForceLocalize && LastLocalizedLanguage == language)
            {
                return;
            }

            TMP_Text tmpText = GetComponent<TMP_Text>();
            Text uiText = tmpText == null ? GetComponent<Text>() : null;
            if (!string.IsNullOrEmpty(mTerm))
            {
                FinalTerm = mTerm;
            }
            else if (string.IsNullOrEmpty(FinalTerm))
            {
                FinalTerm = tmpText != null ? tmpText.text : uiText != null ? uiText.text : null;
            }
            if (string.IsNullOrEmpty(FinalTerm))
            {
                return;
            }
            LastLocalizedLanguage = language;

            string translation = LocalizationManager.GetTranslation(FinalTerm, true, 0, AllowLocalizedParameters);
            if (AllowParameters)
            {
                LocalizationManager.ApplyLocalizationParams(ref translation, gameObject, AllowLocalizedParameters);
            }
            MainTranslation = translation;
            if (tmpText != null)
            {
                tmpText.text = translation;
            }
            else if (uiText != null)
            {
                uiText.text = translation;
            }
            LocalizeEvent.Invoke();
        }
    }
}
