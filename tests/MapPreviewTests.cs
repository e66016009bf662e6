/*
 * Opens the act's map preview from a battle and from a text scenario, and checks where the main
 * camera moves, that the map is shown, and that the camera returns when the preview closes. In the
 * battle it also checks that Confirm starts no shot while the preview is open but does start one
 * once it is closed.
 */
using Battle.Enemies;
using Host;
using Map;
using Map.MinimapView;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>The act's map opened from a battle and from a room, scrolled over and closed, played from the start.</summary>
    public class MapPreviewTests : World
    {
        private static Vector3 CameraPosition => Camera.main.transform.position;

        /// <summary>
        /// Visibility is read from the first child of MapController's object, not from the
        /// controller itself.
        /// </summary>
        private static bool MapShown => MapController.instance.transform.GetChild(0).gameObject.activeSelf;

        [Fact]
        public void Battle_TheMapActionOpensIt_TheAxisScrollsWithinTheMap_FiringWaits_TheButtonClosesIt()
        {
            BootToTheMenu();
            ToFirstBattle(seed: "1111111111");
            // The battle camera's resting position; the same position is expected back after
            // closing.
            Assert.Equal(new Vector3(0f, 0f, -10f), CameraPosition);
            Assert.False(MapShown);

            Press("MapButton");
            Assert.True(MapPreviewOpenClose.isOpen);
            Assert.True(MapShown);
            Assert.True(Commands.Find("MapTitle").activeInHierarchy);
            Press("-VerticalSlow", 120);
            // Down the map as far as the boss allows (its node at -12, the camera stops 5 above it), give or take
            // the bounce.
            Assert.InRange(CameraPosition.y, -7.5f, -6f);
            Press("Confirm");
            // While the preview is open, Confirm must not start a shot.
            Assert.NotEqual(BattleController.BattleState.AWAITING_SHOT_COMPLETION, BattleController.CurrentBattleState);

            Input("click MapButton");
            Input("frames 2");
            Assert.False(MapPreviewOpenClose.isOpen);
            Assert.Equal(new Vector3(0f, 0f, -10f), CameraPosition);
            Assert.False(MapShown);
            Assert.False(Commands.Find("MapTitle").activeInHierarchy);
            Press("Confirm");
            // Once the preview is closed, the same Confirm starts the shot.
            Assert.Equal(BattleController.BattleState.AWAITING_SHOT_COMPLETION, BattleController.CurrentBattleState);
        }

        [Fact]
        public void TextScenario_TheButtonOpensItAtTheRoomsNode_APointerDragScrolls_CloseReturnsTheCamera()
        {
            BootToTheMenu();
            ToFirstBattle(seed: "1234567812");
            WinTheBattle();
            Input("click SkipButton");
            Input("frames 300");
            Press("Confirm");
            // The right-hand slot: the root's last child, the scenario.
            Input("enter NavigationOrb(Clone) Slot3");
            Input("frames 1000");
            Assert.Equal("TextScenario", SceneManager.GetActiveScene().name);
            Vector3 room = CameraPosition;

            Input("click MapButton");
            Input("frames 2");
            Assert.True(MapShown);
            // The preview opens at the height of the current node, which is the scenario's room.
            Assert.Equal(StaticGameData.currentNode.transform.position.y, CameraPosition.y);
            // A drag up the screen scrolls down the map.
            Input("pointer 960 300");
            Input("press Mouse0");
            Input("frames 2");
            // The pointer moves from y 300 to y 900 in steps of 100, with one frame per step, so
            // the drag arrives as motion spread over frames.
            for (int y = 400; y <= 900; y += 100)
            {
                Input("pointer 960 " + y);
                Input("frames 1");
            }
            Input("release Mouse0");
            Input("frames 30");
            // A camera below the node's y means the view moved down the map.
            Assert.True(CameraPosition.y < StaticGameData.currentNode.transform.position.y);

            Input("click MapPreviewClose");
            Input("frames 2");
            Assert.False(MapPreviewOpenClose.isOpen);
            Assert.False(MapShown);
            // The whole camera position, not just its y, must return to where it was in the room.
            Assert.Equal(room, CameraPosition);
        }
    }
}
