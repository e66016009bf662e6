/*
 * Plays runs on fixed seeds from the start into each kind of room between battles: text scenarios,
 * treasure, shop and peg minigame. Each test checks gold, relics, deck, health and the map node
 * the navigation shot reaches. Gold, Relics and Deck read the run's live counts, so each test
 * takes them before acting and asserts the difference. The helpers chain: WinAndNavigate wins a
 * battle, skips its rewards and shoots into a slot; ToTreasure uses it twice; ToPegMinigame leaves
 * the seed's shrine and shoots into the minigame.
 */
using Currency;
using Data.Scenarios;
using Host;
using Loading;
using Scenarios.Shop;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The rooms between the battles, each reached by play from the start on a fixed seed.</summary>
    public class RoomsTests : World
    {
        private static int Gold => CurrencyManager.Instance.GoldAmount;

        private static int Relics => Content.RelicManager.GetOrderedListOfOwnedRelics().Length;

        private static int Deck => DeckManager.completeDeck.Count;

        [Fact]
        public void TextScenario_AnswerGivesGold_TheEndLeadsBackToTheMap()
        {
            ToScenario(StrangerSeed);
            int gold = Gold;

            // The first answer pays 25 gold at once.
            Input("click Response1");
            Assert.Equal(gold + 25, Gold);
            Input("frames 200");
            // From this node, Slot4 leads to the peg minigame on node 2.
            Navigate("Slot4");

            Assert.Equal("PegMinigame", Scene);
            Assert.Equal("Node_2_PegMinigame", StaticGameData.currentNode.name);
        }

        [Fact]
        public void TextScenario_AnswerDamagesAndGivesAnOrb()
        {
            ToScenario(ShrineSeed);
            float health = Content.PlayerHealth.Value;
            int deck = Deck;

            Input("click Response1");

            // The first shrine answer costs 8 health and adds one orb at the end of the deck. The
            // "(Clone)" suffix is stripped before the name is compared with SparkOrb.
            Assert.Equal(health - 8f, Content.PlayerHealth.Value);
            Assert.Equal(deck + 1, Deck);
            Assert.Equal("SparkOrb", DeckManager.completeDeck[Deck - 1].name.Replace("(Clone)", ""));
        }

        [Fact]
        public void TextScenario_OfferedRelicIsTakenBeforeTheConversationGoesOn()
        {
            ToScenario(StrangerSeed);
            int relics = Relics;

            // The third answer offers a relic. The relic is picked and confirmed before the next
            // answer is clicked, and Slot0 then leads to the shop.
            Input("click Response3");
            Input("frames 10");
            Input("click ScenarioRelic1");
            Input("frames 10");
            Input("click RelicConfirm");
            Input("frames 10");
            Input("click Response1");
            Input("frames 300");
            Navigate("Slot0");

            Assert.Equal(relics + 1, Relics);
            Assert.Equal("ShopScenario", Scene);
        }

        [Fact]
        public void Treasure_OpenTheChestTakeTheRelicMoveOn()
        {
            ToTreasure();
            int relics = Relics;

            // Submit opens the chest. The relic is then picked and confirmed, and Slot4 leads to a
            // battle.
            Press("UISubmit");
            Input("frames 60");
            Input("click TreasureRelic1");
            Input("frames 10");
            Input("click RelicConfirm");
            Input("frames 300");
            Navigate("Slot4");

            Assert.Equal(relics + 1, Relics);
            Assert.Equal("Battle", Scene);
        }

        [Fact]
        public void Treasure_BothBombsDetonatedByTheNavigationOrb_LoadABonusChestOfARareRelicWithoutBombs()
        {
            ToTreasure();
            // Cancel leaves the chest closed, and Confirm then fires the navigation orb at the
            // bombs.
            Press("UICancel");
            Input("frames 120");
            Press("Confirm");
            // The orb hits each of the two bombs twice. The chest's last sound must then be
            // BonusChest.
            foreach (string bomb in new[] { "Bomb0", "Bomb0", "Bomb1", "Bomb1" })
            {
                Input("hit NavigationOrb(Clone) " + bomb);
            }
            Assert.Equal("BonusChest", LastPlayed("Chest"));
            Input("frames 300");

            // The treasure room loads again with no bombs, and its chest's relic has rare rarity.
            Assert.Equal("Treasure", Scene);
            Assert.Empty(Object.FindObjectsOfType<Bomb>());
            Press("UISubmit");
            Input("frames 60");
            Assert.Equal(global::Relics.RelicRarity.RARE, Commands.Find("TreasureRelic1").GetComponentInChildren<RelicIcon>().relic.globalRarity);
        }

        [Fact]
        public void Treasure_SkipLeavesWithoutARelic_ItsShotLeadsToItsOneChild()
        {
            // Root battle -> battle (child 0) -> treasure (child 0) -> elite battle.
            ToTreasure();
            int relics = Relics;

            // Cancel skips the chest without taking a relic, and Slot4 leads to its one child, the
            // elite battle on node 3.
            Press("UICancel");
            Input("frames 120");
            Navigate("Slot4");

            Assert.Equal(relics, Relics);
            Assert.Equal("Battle", Scene);
            Assert.Equal("Node_3_Elite", StaticGameData.currentNode.name);
        }

        [Fact]
        public void Shop_BuyAnOrbAndARelic_GoldFalls()
        {
            // Root battle -> battle (child 0) -> shop (Slot4: child 1), with two battles' gold.
            BootToTheMenu();
            ToFirstBattle();
            WinAndNavigate("Slot0");
            WinAndNavigate("Slot4");
            Input("frames 200");
            Assert.Equal("ShopScenario", Scene);
            int gold = Gold;
            int spent = StaticGameData.CurrentRunStats.coinsSpent;
            int deck = Deck;
            int relics = Relics;
            int orbCost = int.Parse(Offer("OrbOffers").GetComponent<ShopItem>().goldText.text);
            // The relic costs 50, so the gold must cover it and the orb together.
            Assert.True(gold >= orbCost + 50);

            Input("click ShopCanvas/OrbOffers/ShopItem(Clone)");
            Input("frames 10");
            Input("click OrbConfirm");
            Input("frames 10");
            Input("click ShopCanvas/RelicOffers/ShopItem(Clone)");
            Input("frames 10");
            Input("click RelicConfirm");

            // Both prices are taken from the gold and added to the run's coinsSpent: gold falls by
            // orbCost + 50, and the deck and relics each grow by one.
            Assert.Equal(gold - orbCost - 50, Gold);
            Assert.Equal(spent + orbCost + 50, StaticGameData.CurrentRunStats.coinsSpent);
            Assert.Equal(deck + 1, Deck);
            Assert.Equal(relics + 1, Relics);
            Input("click ExitShop");
            Input("frames 400");
            // From the shop, Slot0 leads to the elite battle on node 3.
            Navigate("Slot0");
            Assert.Equal("Node_3_Elite", StaticGameData.currentNode.name);
        }

        [Fact]
        public void Shop_AnItemDearerThanTheGoldIsRefused()
        {
            // The shrine's offering (10 gold) leaves less than the relic's 50.
            ToScenario(ShrineSeed);
            // The second answer pays the offering. Slot0 then leads to the shop, which is reached
            // with under 50 gold.
            Input("click Response2");
            Input("frames 200");
            Navigate("Slot0");
            Input("frames 200");
            Assert.Equal("ShopScenario", Scene);
            int gold = Gold;
            int relics = Relics;
            Assert.True(gold < 50);

            Input("click ShopCanvas/RelicOffers/ShopItem(Clone)");
            Input("frames 10");
            Input("click RelicConfirm");

            // The purchase is refused: gold and relics are unchanged, and the relic panel stays
            // open until it is closed.
            Assert.Equal(gold, Gold);
            Assert.Equal(relics, Relics);
            Assert.True(Commands.Find("RelicPanel").activeSelf);
            Input("click RelicPanelClose");
            Assert.False(Commands.Find("RelicPanel").activeSelf);
        }

        [Fact]
        public void PegMinigame_OrbRewardGoesToTheDeck()
        {
            // The shrine's seed draws the orbs' minigame.
            ToPegMinigame(ShrineSeed);
            Assert.IsType<Peglin.PegMinigame.MapDataPegMinigameOrbs>(StaticGameData.dataToLoad);
            int deck = Deck;

            Press("Confirm");
            // The orb entering the dynamic slot gives the orb reward, which is confirmed into the
            // deck. The 900 frames then lead to the battle on node 3.
            Input("enter NavigationOrb(Clone) DynamicSlot(Clone)");
            Input("frames 10");
            Input("click OrbConfirm");
            Input("frames 900");

            Assert.Equal(deck + 1, Deck);
            Assert.Equal("Battle", Scene);
            Assert.Equal("Node_3_Battle", StaticGameData.currentNode.name);
        }

        [Fact]
        public void PegMinigame_RelicRewardIsOwned()
        {
            // The battles' seed draws the shrine and the relics' minigame.
            ToPegMinigame(Seed);
            Assert.IsType<Peglin.PegMinigame.MapDataPegMinigameRelics>(StaticGameData.dataToLoad);
            int relics = Relics;

            Press("Confirm");
            Input("enter NavigationOrb(Clone) DynamicSlot(Clone)");
            Input("frames 10");
            // The relic reward is owned as soon as it is confirmed, with no wait.
            Input("click RelicConfirm");

            Assert.Equal(relics + 1, Relics);
        }

        [Fact]
        public void PegMinigame_AtANodeOfTwoChildren_ASecondShotPicksTheNode()
        {
            // The map's only minigame node has one child, so no play opens a minigame at a node of two: the run is
            // played to the text scenario's node (two children), and the minigame is opened there as the map opens a room.
            ToScenario(StrangerSeed);
            // Takes the first orbs minigame from the forest list and gives it the forest's
            // bouncer, background and the pegboard frame before dataToLoad is set and the scene is
            // loaded.
            MapDataPegMinigame minigame = Content.ForestPegMinigames.Find(m => m is Peglin.PegMinigame.MapDataPegMinigameOrbs);
            minigame.bouncerPrefab = Content.ForestBackground.BouncerPrefab;
            minigame.background = Content.ForestBackground.Background;
            minigame.pegboardFrame = Content.PegMinigamePegboardFrame;
            StaticGameData.dataToLoad = minigame;
            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.PEG_MINIGAME);
            Input("frames 120");
            Press("Confirm");
            Input("enter NavigationOrb(Clone) DynamicSlot(Clone)");
            Input("frames 10");
            Input("click OrbConfirm");
            Input("frames 60");

            // The reward shot leaves chosenNextNodeIndex at 1 and two dynamic slots, one per
            // child. The second shot sets the index to 0, which leads to the shop.
            Assert.Equal(1, StaticGameData.chosenNextNodeIndex);
            Assert.Equal(2, Object.FindObjectsOfType<Peglin.PegMinigame.DynamicSlotTrigger>().Length);
            Press("Confirm");
            Input("enter NavigationOrb(Clone) DynamicSlot(Clone)");
            Input("frames 900");
            Assert.Equal(0, StaticGameData.chosenNextNodeIndex);
            Assert.Equal("ShopScenario", Scene);
        }

        [Fact]
        public void Rooms_NavigationShotsLeadThroughTheMap()
        {
            // Root battle -> text scenario (child 1) -> shop (Slot0: child 0) -> battle (Slot4: the last child).
            ToScenario(StrangerSeed);
            Input("click Response1");
            Input("frames 200");
            Navigate("Slot0");

            Assert.Equal("ShopScenario", Scene);
            Assert.Equal("Node_2_Shop", StaticGameData.currentNode.name);
            // The 200 frames before ExitShop and the 400 after it let the shop and then the map
            // load.
            Input("frames 200");
            Input("click ExitShop");
            Input("frames 400");
            Navigate("Slot4");

            Assert.Equal("Battle", Scene);
            Assert.Equal("Node_3_Battle", StaticGameData.currentNode.name);
        }

        private static GameObject Offer(string offers)
        {
            // Builds a path-style name for the ShopItem clone under the given offers group of the
            // shop canvas.
            return Commands.Find("ShopCanvas/" + offers + "/ShopItem(Clone)");
        }

        /// <summary>The battle won, its rewards skipped, the navigation shot into the slot.</summary>
        private void WinAndNavigate(string slot)
        {
            WinTheBattle();
            Input("click SkipButton");
            Input("frames 300");
            Navigate(slot);
        }

        /// <summary>A new run of the battles' seed: its first battle and the left child's won, the shot into the treasure.</summary>
        private void ToTreasure()
        {
            BootToTheMenu();
            ToFirstBattle();
            WinAndNavigate("Slot0");
            WinAndNavigate("Slot0");
            Assert.Equal("Treasure", Scene);
        }

        /// <summary>The seed's scenario (the shrine) left at once (its "Walk on."), the shot into the minigame's slot.</summary>
        private void ToPegMinigame(string seed)
        {
            ToScenario(seed);
            // The cast throws, failing the test, unless the scenario data is a MapDataScenario.
            // Its name must also be Shrine.
            Assert.Equal("Shrine", ((MapDataScenario)StaticGameData.dataToLoad).scenarioName);
            Input("click Response4");
            Input("frames 200");
            Navigate("Slot4");
            Assert.Equal("PegMinigame", Scene);
        }
    }
}
