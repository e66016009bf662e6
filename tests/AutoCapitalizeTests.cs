using I2.Loc;
using PeglinUI.UIUtils;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AutoCapitalizeTests : World
    {
        [Fact]
        public void Text_IsUppercasedAgainAfterEachLocalization()
        {
            var source = new LanguageSourceData();
            source.SetTranslation("Menu/Play", "English", "Play");
            source.SetTranslation("Menu/Play", "Deutsch", "Spielen", "de");
            LocalizationManager.AddSource(source);

            var label = new GameObject("PlayLabel", typeof(RectTransform));
            label.AddComponent<AutoCapitalize>();
            label.GetComponent<Localize>().Term = "Menu/Play";
            var text = label.GetComponent<TextMeshProUGUI>();
            Assert.Equal("PLAY", text.text);

            LocalizationManager.CurrentLanguage = "Deutsch";
            Assert.Equal("SPIELEN", text.text);
        }
    }
}
