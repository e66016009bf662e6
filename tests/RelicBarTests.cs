using System.Linq;
using Coffee.UIEffects;
using Host;
using PeglinUI;
using PeglinUI.LoadoutManager;
using PeglinUI.OrbDisplay;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The relic bar under the persistent UI, played from the start: the run's relics in it, the relics' tooltips on
    /// the pointer, a relic's flash and sound when it acts, and the RelicAndOrbInfo action's inspection.
    /// </summary>
    public class RelicBarTests : World
    {
        /// <summary>A seed whose run draws a stone first and offers the starting-ballwark relic.</summary>
        private static ImageCarousel Bar => Commands.Find("RelicBar").GetComponent<ImageCarousel>();

        private static string[] BarRelics => Bar.Elements.Select(e => e.GetComponent<RelicIcon>().relic.name).ToArray();

        /// <summary>The TooltipManager's relic tooltip (its second, after the orbs').</summary>
        private static GameObject RelicTooltip => Commands.Find("Tooltip(Clone)#2");

        private static string RelicTooltipName => Commands.Find("TooltipName#2").GetComponent<TextMeshProUGUI>().text;

        private void Press(string action)
        {
            Input("press " + action);
            Input("frames 1");
            Input("release " + action);
            Input("frames 30");
        }

        [Fact]
        public void Bar_HoldsTheRunsRelics_AfterALossANewRunHoldsOnlyItsOwn()
        {
            BootToTheMenu();
            ToFirstBattle("ballwark_start");
            Assert.Equal(new[] { "PeglinsPouch", "ballwark_start" }, BarRelics);

            LoseTheBattle();
            Input("click GameOverContinue");
            Input("frames 200");
            Input("click RunSummaryNextButton");
            Input("click RunSummaryContinueButton");
            Input("frames 320");
            ToFirstBattle(seed: null);

            Assert.Equal(new[] { "PeglinsPouch" }, BarRelics);
        }

        [Fact]
        public void Pointer_OverARelicChoiceAndOverTheBar_ShowsThatRelicsTooltip_AwayHidesIt()
        {
            BootToTheMenu();
            ToRelicChoice(Seed);
            string offered = Commands.Find("RelicChoiceIcon1").GetComponent<RelicIcon>().relic.nameKey;

            Input("pointer 760 740");
            Input("frames 30");
            Assert.True(RelicTooltip.activeInHierarchy);
            Assert.Equal(offered, RelicTooltipName);
            Input("pointer 960 100");
            Input("frames 5");
            Assert.False(RelicTooltip.activeInHierarchy);

            ChooseAndGoToBattle("ballwark_start");
            // The bar's icons lie over each other (its layout is not computed): the last one is on top.
            Input("pointer 100 1020");
            Input("frames 30");
            Assert.True(RelicTooltip.activeInHierarchy);
            Assert.Equal(Bar.Elements.Last().GetComponent<RelicIcon>().relic.nameKey, RelicTooltipName);
            Input("pointer 960 100");
            Input("frames 5");
            Assert.False(RelicTooltip.activeInHierarchy);
        }

        [Fact]
        public void RelicUsed_FlashesItsIconAndPlaysItsSound()
        {
            BootToTheMenu();
            ToRelicChoice(Seed);
            int choice = Enumerable.Range(1, 3).First(i => Commands.Find("RelicChoiceIcon" + i).GetComponent<RelicIcon>().relic.name == "ballwark_start");
            Input("click RelicChoice" + choice);
            Input("click ConfirmRelicButton");

            // The battle's start gives the ballwark: its icon's colour goes to full and back.
            float brightest = 0f;
            for (int frame = 0; frame < 900; frame++)
            {
                Input("frames 1");
                GameObject icon = Bar.Elements.FirstOrDefault(e => e.GetComponent<RelicIcon>().relic.name == "ballwark_start");
                brightest = Mathf.Max(brightest, icon.GetComponent<UIEffect>().colorFactor);
            }
            Assert.Equal(1f, brightest);
            Assert.Equal("ballwark_start", LastPlayed(Bar.GetComponent<AudioSource>()));
        }

        [Fact]
        public void RelicAndOrbInfo_SelectsTheFirstRelic_ThenTheDrawnOrb_ThenGoesBack()
        {
            BootToTheMenu();
            ToFirstBattle("ballwark_start");
            // The inspection is for the keys (or a pad): a key held makes the keyboard the input type.
            Input("press Space");
            Input("frames 40");
            Input("release Space");
            GameObject before = EventSystem.current.currentSelectedGameObject;

            Press("RelicAndOrbInfo");
            Assert.Same(Bar.Elements[0], EventSystem.current.currentSelectedGameObject);
            Assert.True(RelicTooltip.activeInHierarchy);
            Assert.Equal(Bar.Elements[0].GetComponent<RelicIcon>().relic.nameKey, RelicTooltipName);

            Press("RelicAndOrbInfo");
            var deck = Object.FindObjectOfType<DeckInfoManager>();
            Assert.Same(deck.currentOrb.GetComponentInChildren<UpcomingOrbDisplay>().gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.True(deck.orbInspectionButtonPrompt.activeSelf);
            Assert.False(RelicTooltip.activeInHierarchy);

            Press("RelicAndOrbInfo");
            Assert.Same(before, EventSystem.current.currentSelectedGameObject);
            Assert.False(deck.orbInspectionButtonPrompt.activeSelf);
            Assert.True(Commands.Find("RelicButtonPrompt").activeSelf);
        }
    }
}
