/*
 * Creates one localized tooltip child for each distinct description key whose keyword appears in a
 * style tag of the given text, and returns how many were made. OrbInfoWidget.Initialize calls it
 * with an attack's English description.
 */
using TMPro;
using UnityEngine;
using MoreMountains.Tools;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace PeglinUI.OrbDisplay
{
    public class TooltipKeywordDescriptions : MonoBehaviour
    {
        [SerializeField] private GameObject _keywordDescriptionPrefab;
        [SerializeField] private GameObject _keywordDescriptionPrefabScreenSpace;

        [SerializeField] private KeywordDescriptionPair[] _keywordDescriptionMapping;

        /// <summary>
        /// Group 1 captures the style name from text like &lt;style=Name&gt;words&lt;/style. The
        /// tag match ignores case, but the keyword comparison below is exact.
        /// </summary>
        private string keywordRegexPattern = @"\<style=(\w+)\>[!\w+][\w\s]+\<\/style";
        
        public int UpdateString(string englishDesc)
        {
            // Old tooltips are removed first, so repeated calls never stack them.
            transform.MMDestroyAllChildren();

            Regex rx = new(keywordRegexPattern, RegexOptions.IgnoreCase);
            List<string> activeStatuses = new();

            for (Match m = rx.Match(englishDesc); m.Success; m = m.NextMatch())
            {
                Group g = m.Groups[1];
                foreach (KeywordDescriptionPair pair in _keywordDescriptionMapping)
                {
                    // A keyword repeated in the text, or two keywords sharing one DescriptionLoc,
                    // still yield one tooltip. Tooltips follow the order keys are first found.
                    if (g.Captures[0].ToString() == pair.Keyword && !activeStatuses.Contains(pair.DescriptionLoc))
                    {
                        activeStatuses.Add(pair.DescriptionLoc);
                    }
                }
            }

            // A Canvas parent is required. Any non-world-space render mode uses the screen-space
            // prefab.
            var isScreenSpace = GetComponentInParent<Canvas>().renderMode != RenderMode.WorldSpace;

            foreach (string statusKey in activeStatuses)
            {
                GameObject toolTip = isScreenSpace
                    ? Instantiate(_keywordDescriptionPrefabScreenSpace, transform)
                    : Instantiate(_keywordDescriptionPrefab, transform);
                // The localization term is "Statuses/" followed by the description key.
                toolTip.GetComponentInChildren<I2.Loc.Localize>().Term = "Statuses/" + statusKey;
            }
            return activeStatuses.Count;
        }
    }
}
