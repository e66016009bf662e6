// The deck view, as the battle, the map and the rooms hold it: the InventoryViewController with its grid of the deck's
// orbs (DeckOrb(Clone), each an inspect option), its back button (DeckBack), the orb panel that inspects, removes or
// duplicates an orb (OrbPanel: OrbTitle, OrbConfirm, OrbPanelClose) and the upgrade panel (DeckUpgradePanel:
// DeckUpgradeConfirm, DeckUpgradePanelClose); and the deck button (DeckButton, or the DeckButton action) that opens and
// closes it, mirroring the open state into its Animator.
using Coffee.UIEffects;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The deck view and its button under the scene's canvas; the playfield's pointer detector (where the scene has
        /// one) is hidden while it is open, and so is each HUD part given (GameBlockingWindowHide).
        /// </summary>
        public static InventoryViewController DeckView(Canvas canvas, GameObject playfield, params GameObject[] hidden)
        {
            var view = Inactive<InventoryViewController>("InventoryView", canvas.transform);
            view.deckManager = Content.DeckManager;
            view.relicManager = Content.RelicManager;
            view.cruciballManager = Content.CruciballManager;
            view.playfieldMouseDetector = playfield;

            GameObject main = RoomObject("DeckContainer", view.transform);
            Wire(view, "_mainContainer", main);
            var grid = Ui<InventoryGridPopulator>("DeckGrid", main.transform);
            grid.cruciballManager = Content.CruciballManager;
            grid.deckManager = Content.DeckManager;
            grid.relicManager = Content.RelicManager;
            grid.upgradeOptionPrefab = Content.Prefab("DeckOrb", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                go.AddComponent<ButtonHandleHover>();
                OrbDisplay(go.AddComponent<UpgradeOption>());
            });
            view.inventoryGridPopulator = grid;
            view.backButton = Button("DeckBack", main.transform, view.HideInventory);
            view.upgradeConfirmationPanelInspect = OrbPanel(view.transform);
            view.upgradeConfirmationOrbUpgrade = OrbUpgradePanel("Deck", view.transform);
            foreach (GameObject part in hidden)
            {
                view.gameObject.AddComponent<GameBlockingWindowHide>().toControl = part;
            }
            view.gameObject.SetActive(true);

            Button button = Button("DeckButton", canvas.transform, view.DeckButtonPressed);
            var input = button.gameObject.AddComponent<MapButtonToInput>();
            Wire(input, "_rewiredAction", "DeckButton");
            Wire(input, "_buttonDown", true);
            Wire(input, "_isBlockingWindow", true);
            button.gameObject.AddComponent<Animator>();
            button.gameObject.AddComponent<DeckButton>();
            return view;
        }
    }
}
