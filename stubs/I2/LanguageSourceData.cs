// Stand-in for I2 Localization's LanguageSourceData, LanguageData and TermData: a plain source of languages
// (name, code) and terms with one translation per language.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
    [Serializable]
    public class LanguageData
    {
        public string Name;
        public string Code;
    }

    [Serializable]
    public class TermData
    {
        public string Term;
        public string[] Languages = new string[0];

        public string GetTranslation(int idx)
        {
            return idx >= 0 && idx < Languages.Length ? Languages[idx] : null;
        }

        public void SetTranslation(int idx, string translation)
        {
            if (idx < 0)
            {
                return;
            }
            if (idx >= Languages.Length)
            {
                Array.Resize(ref Languages, idx + 1);
            }
            Languages[idx] = translation;
        }
    }

    [Serializable]
    public class LanguageSourceData
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();

        /// <summary>Adds the language (if not already there) and returns its index.</summary>
        public int AddLanguage(string LanguageName, string LanguageCode)
        {
            int index = GetLanguageIndex(LanguageName);
            if (index >= 0)
            {
                return index;
            }
            mLanguages.Add(new LanguageData { Name = LanguageName, Code = LanguageCode });
            return mLanguages.Count - 1;
        }

        /// <summary>Returns the term's data, adding the term (with no translations) if it is not there.</summary>
        public TermData AddTerm(string term)
        {
            TermData data = GetTermData(term);
            if (data == null)
            {
                data = new TermData { Term = term, Languages = new string[mLanguages.Count] };
                mTerms.Add(data);
            }
            return data;
        }

        /// <summary>Sets the term's translation in the named language, adding the term and the language as needed.</summary>
        public void SetTranslation(string term, string languageName, string translation, string languageCode = null)
        {
            int index = GetLanguageIndex(languageName);
            if (index < 0)
            {
                index = AddLanguage(languageName, languageCode ?? "");
            }
            AddTerm(term).SetTranslation(index, translation);
        }

        public TermData GetTermData(string term)
        {
            return string.IsNullOrEmpty(term) ? null : mTerms.Find(t => t.Term == term);
        }

        public int GetLanguageIndex(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return -1;
            }
            int index = mLanguages.FindIndex(l => l.Name == language);
            return index >= 0 ? index : mLanguages.FindIndex(l => string.Equals(l.Name, language, StringComparison.OrdinalIgnoreCase));
        }

        public int GetLanguageIndexFromCode(string code)
        {
            return string.IsNullOrEmpty(code) ? -1 : mLanguages.FindIndex(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        public List<string> GetLanguages()
        {
            return mLanguages.ConvertAll(l => l.Name);
        }

        /// <summary>The term's non-empty translation in the language, if the source has one.</summary>
        public bool TryGetTranslation(string term, out string translation, string language)
        {
            translation = GetTermData(term)?.GetTranslation(GetLanguageIndex(language));
            if (string.IsNullOrEmpty(translation))
            {
                translation = null;
                return false;
            }
            return true;
        }
    }
}
