// Stand-in for I2 Localization's LocalizationManager: the current language, the language sources whose terms
// are looked up (a term with no translation comes back as the term), and the {[NAME]} parameters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        public delegate object _GetParam(string param);

        private const string LanguagePrefsKey = "I2 Language";
        private static readonly string[] RightToLeftCodes = { "ar", "arc", "dv", "fa", "ha", "he", "khw", "ks", "ku", "ps", "ur", "yi" };

        private static string mCurrentLanguage;
        private static string mLanguageCode;
        private static bool _startupLanguageChosen;

        /// <summary>Raised after every language change (and every LocalizeAll).</summary>
        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>The language sources, looked up in order; by default one source holding English ("en") and no terms.</summary>
        public static List<LanguageSourceData> Sources = new List<LanguageSourceData>();

        /// <summary>The global parameter managers, asked for parameter values after the local ones.</summary>
        public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        public static bool IsRight2Left;

        static LocalizationManager()
        {
            Reset();
            PlayerLoop.Resetting += Reset;
        }

        /// <summary>Back to the start: the default source only, English, no global parameter managers.</summary>
        private static void Reset()
        {
            // This stub starts with a single English source that holds no terms, whereas I2 fills
            // its sources from the project's language-source assets, so every term here goes
            // untranslated until a source is added.
            Sources.Clear();
            var source = new LanguageSourceData();
            source.AddLanguage("English", "en");
            Sources.Add(source);
            ParamManagers.Clear();
            mCurrentLanguage = "English";
            mLanguageCode = "en";
            IsRight2Left = false;
            _startupLanguageChosen = false;
        }

        /// <summary>On first use, picks the language remembered from the last run, if the sources have it.</summary>
        private static void InitializeIfNeeded()
        {
            if (_startupLanguageChosen)
            {
                return;
            }
            _startupLanguageChosen = true;
            string saved = PlayerPrefs.GetString(LanguagePrefsKey, "");
            string language = GetSupportedLanguage(saved);
            if (language == null && !HasLanguage(mCurrentLanguage))
            {
                language = GetAllLanguages().FirstOrDefault();
            }
            if (language != null)
            {
                mCurrentLanguage = language;
                mLanguageCode = GetLanguageCode(language);
                IsRight2Left = IsRTL(mLanguageCode);
            }
        }

        public static void AddSource(LanguageSourceData Source)
        {
            if (Source != null && !Sources.Contains(Source))
            {
                Sources.Add(Source);
            }
        }

        public static string CurrentLanguage
        {
            get
            {
                InitializeIfNeeded();
                return mCurrentLanguage;
            }
            set
            {
                InitializeIfNeeded();
                string language = GetSupportedLanguage(value);
                if (language != null && language != mCurrentLanguage)
                {
                    SetLanguageAndCode(language, GetLanguageCode(language));
                }
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                InitializeIfNeeded();
                return mLanguageCode;
            }
            set
            {
                InitializeIfNeeded();
                string language = GetLanguageFromCode(value);
                if (language != null && mLanguageCode != value)
                {
                    SetLanguageAndCode(language, value);
                }
            }
        }

        /// <summary>Makes the language current, remembers it for the next run, and re-localizes everything.</summary>
        public static void SetLanguageAndCode(string LanguageName, string LanguageCode, bool RememberLanguage = true, bool Force = false)
        {
            InitializeIfNeeded();
            if (string.IsNullOrEmpty(LanguageName))
            {
                return;
            }
            if (mCurrentLanguage == LanguageName && mLanguageCode == LanguageCode && !Force)
            {
                return;
            }
            if (RememberLanguage)
            {
                PlayerPrefs.SetString(LanguagePrefsKey, LanguageName);
            }
            mCurrentLanguage = LanguageName;
            mLanguageCode = LanguageCode ?? "";
            IsRight2Left = IsRTL(mLanguageCode);
            LocalizeAll(Force);
        }

        /// <summary>Re-localizes every Localize component, then raises OnLocalizeEvent.</summary>
        public static void LocalizeAll(bool Force = false)
        {
            InitializeIfNeeded();
            foreach (Localize localize in Object.FindObjectsOfType<Localize>(true))
            {
                localize.OnLocalize(Force);
            }
            OnLocalizeEvent?.Invoke();
        }

        public static bool IsRTL(string Code)
        {
            if (string.IsNullOrEmpty(Code))
            {
                return false;
            }
            string baseCode = Code.Split('-')[0].ToLowerInvariant();
            return Array.IndexOf(RightToLeftCodes, baseCode) >= 0;
        }

        /// <summary>
        /// SkipDisabled is ignored, so every named language of every source is listed, whereas I2
        /// can leave out the languages marked as disabled.
        /// </summary>
        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            var languages = new List<string>();
            foreach (LanguageSourceData source in Sources)
            {
                foreach (string language in source.GetLanguages())
                {
                    if (!string.IsNullOrEmpty(language) && !languages.Contains(language))
                    {
                        languages.Add(language);
                    }
                }
            }
            return languages;
        }

        /// <summary>The language's code, or "" when no source has the language.</summary>
        public static string GetLanguageCode(string LanguageName)
        {
            foreach (LanguageSourceData source in Sources)
            {
                int index = source.GetLanguageIndex(LanguageName);
                if (index >= 0)
                {
                    return source.mLanguages[index].Code ?? "";
                }
            }
            return "";
        }

        /// <summary>The language with that code (or, unless exactMatch, with the same base code), or null.</summary>
        public static string GetLanguageFromCode(string Code, bool exactMatch = true)
        {
            if (string.IsNullOrEmpty(Code))
            {
                return null;
            }
            foreach (LanguageSourceData source in Sources)
            {
                int index = source.GetLanguageIndexFromCode(Code);
                if (index >= 0)
                {
                    return source.mLanguages[index].Name;
                }
            }
            if (!exactMatch)
            {
                string baseCode = Code.Split('-')[0];
                foreach (LanguageData language in Sources.SelectMany(s => s.mLanguages))
                {
                    if (language.Code != null && string.Equals(language.Code.Split('-')[0], baseCode, StringComparison.OrdinalIgnoreCase))
                    {
                        return language.Name;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Initialize is ignored here and the startup language is never chosen by this check,
        /// whereas I2 runs its first-use initialization when the argument is true.
        /// </summary>
        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            if (string.IsNullOrEmpty(Language))
            {
                return false;
            }
            if (Sources.Any(s => s.GetLanguageIndex(Language) >= 0))
            {
                return true;
            }
            if (AllowDiscartingRegion)
            {
                string baseName = WithoutRegion(Language);
                return GetAllLanguages().Any(l => string.Equals(WithoutRegion(l), baseName, StringComparison.OrdinalIgnoreCase));
            }
            return false;
        }

        private static string GetSupportedLanguage(string Language)
        {
            if (string.IsNullOrEmpty(Language))
            {
                return null;
            }
            foreach (LanguageSourceData source in Sources)
            {
                int index = source.GetLanguageIndex(Language);
                if (index >= 0)
                {
                    return source.mLanguages[index].Name;
                }
            }
            string baseName = WithoutRegion(Language);
            return GetAllLanguages().FirstOrDefault(l => string.Equals(WithoutRegion(l), baseName, StringComparison.OrdinalIgnoreCase));
        }

        private static string WithoutRegion(string language)
        {
            int bracket = language.IndexOf('(');
            return (bracket > 0 ? language.Substring(0, bracket) : language).Trim();
        }

        /// <summary>The term's translation in the current (or the override) language; the term itself when it has none.</summary>
        public static string GetTranslation(string Term, bool fixForRTL = true, int maxLineLengthForRTL = 0, bool allowLocalizedParameters = true,
            bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool ignoreRTLnumbers = true)
        {
            // fixForRTL, maxLineLengthForRTL and ignoreRTLnumbers are passed on but never used, so
            // right-to-left text comes back unchanged, whereas I2 reshapes it when the language is
            // right-to-left.
            TryGetTranslation(Term, out string translation, fixForRTL, maxLineLengthForRTL, allowLocalizedParameters, applyParameters,
                localParametersRoot, overrideLanguage, ignoreRTLnumbers);
            return translation;
        }

        /// <summary>False, with the term as the translation, when no source translates the term in the language.</summary>
        public static bool TryGetTranslation(string Term, out string Translation, bool fixForRTL = true, int maxLineLengthForRTL = 0,
            bool allowLocalizedParameters = true, bool applyParameters = false, GameObject localParametersRoot = null,
            string overrideLanguage = null, bool ignoreRTLnumbers = true)
        {
            Translation = Term ?? "";
            if (string.IsNullOrEmpty(Term))
            {
                return false;
            }
            string language = string.IsNullOrEmpty(overrideLanguage) ? CurrentLanguage : overrideLanguage;
            foreach (LanguageSourceData source in Sources)
            {
                if (source.TryGetTranslation(Term, out string found, language))
                {
                    if (applyParameters)
                    {
                        ApplyLocalizationParams(ref found, localParametersRoot, allowLocalizedParameters);
                    }
                    Translation = found;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Replaces each {[NAME]} with the value from the global parameter managers.</summary>
        public static void ApplyLocalizationParams(ref string translation, bool allowLocalizedParameters = true)
        {
            ApplyLocalizationParams(ref translation, p => GetLocalizationParam(p, null), allowLocalizedParameters);
        }

        /// <summary>Replaces each {[NAME]} with the value from the root's parameter managers, then the global ones.</summary>
        public static void ApplyLocalizationParams(ref string translation, GameObject root, bool allowLocalizedParameters = true)
        {
            ApplyLocalizationParams(ref translation, p => GetLocalizationParam(p, root), allowLocalizedParameters);
        }

        /// <summary>Replaces each {[NAME]} with the given value, or else the value from the global parameter managers.</summary>
        public static void ApplyLocalizationParams(ref string translation, Dictionary<string, object> parameters, bool allowLocalizedParameters = true)
        {
            ApplyLocalizationParams(ref translation,
                p => parameters != null && parameters.TryGetValue(p, out object value) && value != null ? value : GetLocalizationParam(p, null),
                allowLocalizedParameters);
        }

        /// <summary>
        /// Replaces each {[NAME]} whose value getParam knows; the others stay. With allowLocalizedParameters, a value
        /// that is a translated term is replaced by its translation.
        /// </summary>
        public static void ApplyLocalizationParams(ref string translation, _GetParam getParam, bool allowLocalizedParameters = true)
        {
            if (string.IsNullOrEmpty(translation) || getParam == null)
            {
                return;
            }
            var result = new StringBuilder();
            int position = 0;
            while (true)
            {
                int start = translation.IndexOf("{[", position, StringComparison.Ordinal);
                int end = start < 0 ? -1 : translation.IndexOf("]}", start + 2, StringComparison.Ordinal);
                if (end < 0)
                {
                    break;
                }
                string name = translation.Substring(start + 2, end - start - 2);
                object value = getParam(name);
                result.Append(translation, position, start - position);
                if (value == null)
                {
                    result.Append(translation, start, end + 2 - start);
                }
                else
                {
                    string text = value.ToString();
                    if (allowLocalizedParameters && TryGetTranslation(text, out string translated))
                    {
                        text = translated;
                    }
                    result.Append(text);
                }
                position = end + 2;
            }
            result.Append(translation, position, translation.Length - position);
            translation = result.ToString();
        }

        /// <summary>The parameter's value from the root's enabled parameter managers, then the global ones; null if none has it.</summary>
        internal static string GetLocalizationParam(string ParamName, GameObject root)
        {
            if (root)
            {
                foreach (MonoBehaviour component in root.GetComponents<MonoBehaviour>())
                {
                    if (component is ILocalizationParamsManager manager && component.enabled)
                    {
                        string value = manager.GetParameterValue(ParamName);
                        if (value != null)
                        {
                            return value;
                        }
                    }
                }
            }
            foreach (ILocalizationParamsManager manager in ParamManagers.ToList())
            {
                string value = manager.GetParameterValue(ParamName);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }
    }
}
