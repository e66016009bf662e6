// The rooms' content: the text scenarios' conversations (a data file beside the program, as the engine ships the
// dialogue database), the asset that the conversations call for gold and health, the navigation board of the text
// scenarios' map data (the map's), the shop's offer and the minigame's slot as prefabs, an uncommon orb (the shop
// and the minigame draw an orb's rarity, then an orb of it) and the relics' blank art, which the shop shows.
using System.IO;
using Data.Scenarios;
using Peglin.PegMinigame;
using PixelCrushers.DialogueSystem;
using Scenarios;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Host
{
    public static partial class Content
    {
        /// <summary>The dialogue data file, under the program's data folder (Application.dataPath).</summary>
        public const string DialogueFile = "Dialogue/Scenarios.json";

        public static DialogueDatabase DialogueDatabase { get; private set; }

        /// <summary>The asset whose methods the conversations call for gold, health and max health.</summary>
        public static DialogueScriptableObjectInteractions DialogueInteractions { get; private set; }

        public static GameObject ShopItemPrefab { get; private set; }
        public static GameObject DynamicSlotPrefab { get; private set; }
        public static GameObject BounceIndicator { get; private set; }

        static partial void FillRooms()
        {
            DialogueDatabase = DialogueDatabase.FromFile(Path.Combine(Application.dataPath, DialogueFile));
            DialogueInteractions = Asset<DialogueScriptableObjectInteractions>("DialogueInteractions");
            DialogueInteractions.deckManager = DeckManager;
            DialogueInteractions.relicManager = RelicManager;
            DialogueInteractions.playerHealth = PlayerHealth;
            DialogueInteractions.playerMaxHealth = PlayerMaxHealth;

            // A text scenario leaves by a shot through the battles' board.
            var navigation = Asset<PegLayout>("ScenarioNavigationLayout");
            navigation.PegLayoutData = new AssetReference("Forest1");
            foreach (MapDataScenario scenario in ForestScenarios)
            {
                scenario.navigationPegLayout = navigation;
            }

            // The shop and the minigame draw an orb's rarity first (common, uncommon, rare), then an orb of it.
            if (!Orbs.Exists(o => o.GetComponent<PachinkoBall>().orbRarity == PachinkoBall.OrbRarity.UNCOMMON))
            {
                GameObject orb = Orbs.Find(o => o != Orbs[0] && o.GetComponent<Battle.Attacks.Attack>().Level == 1
                    && o.GetComponent<PachinkoBall>().orbRarity == PachinkoBall.OrbRarity.COMMON);
                orb.GetComponent<PachinkoBall>().orbRarity = PachinkoBall.OrbRarity.UNCOMMON;
            }

            // The shop's offers show the relic's art (a blank one where it has none).
            foreach (Relics.Relic relic in RelicManager.globalRelics.relics)
            {
                if (relic.sprite == null)
                {
                    relic.sprite = BlankSprite(relic.name);
                }
            }

            BounceIndicator = Prefab("BounceIndicator", go => go.AddComponent<SpriteRenderer>());
            ShopItemPrefab = Prefab("ShopItem", Scenes.BuildShopItem);
            DynamicSlotPrefab = Prefab("DynamicSlot", go =>
            {
                var trigger = go.AddComponent<BoxCollider2D>();
                trigger.isTrigger = true;
                trigger.size = new Vector2(2f, 1f);
                var slot = go.AddComponent<DynamicSlotTrigger>();
                Scenes.Wire(slot, "_rewardRenderer", Child(go, "Reward").AddComponent<SpriteRenderer>());
                go.AddComponent<FadeInOut>();
            });
        }
    }
}
