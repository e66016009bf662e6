using System;

namespace PeglinUI.SettingsMenu.Options
{
    /// <summary>
    /// One entry of a carousel: a localization term when isTranslatable, else the text shown as is.
    /// </summary>
    [Serializable]
    public class CarouselTextItem
    {
        public string item;
        public bool isTranslatable;
    }
}
