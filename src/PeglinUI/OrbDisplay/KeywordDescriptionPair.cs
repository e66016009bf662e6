using System;
using UnityEngine;

namespace PeglinUI.OrbDisplay
{
    /// <summary>
    /// Maps a style keyword of a tooltip text to the key of its description under "Statuses/".
    /// </summary>
    [Serializable]
    public class KeywordDescriptionPair
    {
        [SerializeField] private string _keyword;
        [SerializeField] private string _descriptionLoc;

        public string Keyword => _keyword;
        public string DescriptionLoc => _descriptionLoc;
    }
}
