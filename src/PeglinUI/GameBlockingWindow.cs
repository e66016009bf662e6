/*
 * Static checks that combine the open flags of the inventory, map preview, text scenario, tutorial
 * and upgrade confirmation windows. cursorChangeWindowOpen also counts the shop and the battle
 * upgrade canvas, and CursorManagement uses it to decide whether closing an overlay should leave
 * the regular cursor.
 */
using Map;
using Map.MinimapView;
using PeglinUI.PostBattle;
using Scenarios;
using Tutorial;

namespace PeglinUI {
    public static class GameBlockingWindow {
        public static bool windowOpen => InventoryViewController.isOpen || MapPreviewOpenClose.isOpen || TextScenarioInteractions.isOpen || TutorialWindow.isOpen || UpgradeConfirmationPanel.isOpen || UpgradeConfirmationBase.isOpen;

        public static bool cursorChangeWindowOpen => InventoryViewController.isOpen || MapPreviewOpenClose.isOpen || TextScenarioInteractions.isOpen || TutorialWindow.isOpen || UpgradeConfirmationPanel.isOpen || UpgradeConfirmationBase.isOpen || Scenarios.Shop.ShopManager.isOpen || BattleUpgradeCanvas.isOpen;

        public static bool wasOpenThisFrame {
            get {
                if ((!InventoryViewController.wasOpenThisFrame && !MapPreviewOpenClose.wasOpenThisFrame && !TextScenarioInteractions.isOpen && !TutorialWindow.wasOpenThisFrame && !UpgradeConfirmationPanel.isOpen)) {
                    // This is reached only when every earlier check is false.
                    return UpgradeConfirmationBase.isOpen;
                }
                return true;
            }
        }
    }
}
