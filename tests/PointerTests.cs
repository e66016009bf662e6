/*
 * Battle pointer tests. Each boots to the menu, reaches the first battle and moves a simulated
 * pointer to screen points on the board or on the slime. Ball and Aim read the active orb and its
 * aim vector. Point moves the pointer and waits two frames, and EndShot carries a fired shot
 * through to the next turn.
 */
using System.Linq;
using Battle;
using Host;
using PeglinUI;
using PeglinUI.ControllerSupport;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The pointer in battle, played from the start: the screen is 1920 x 1080 over the camera's view, so (744, 432) and
    /// (1176, 432) lie on the pegboard, left and right, and (528, 756) on the slime.
    /// </summary>
    public class PointerTests : World
    {
        /// <summary>
        /// Looked up again on each read, because each turn draws a new ball.
        /// </summary>
        private static GameObject Ball => Object.FindObjectOfType<BattleController>().activePachinkoBall;

        private static Vector2 Aim => Ball.GetComponent<PachinkoBall>().aimVector;

        private void Point(int x, int y)
        {
            Input("pointer " + x + " " + y);
            Input("frames 2");
        }

        /// <summary>The ball falls into the bottom; the stone's shot then reaches the slime, and the enemies take their turn.</summary>
        private void EndShot()
        {
            Input("enter " + Ball.name + " Bottom");
            Input("frames 60");
            // Picks the first enabled shot among the ShotBehaviors in the scene.
            Input("enter " + Object.FindObjectsOfType<Battle.Attacks.ShotBehavior>().First(s => s.isActiveAndEnabled).name + " Slime(Clone)");
            Input("frames 300");
        }

        private static string Text(string name) => Commands.Find(name).GetComponent<TMP_Text>().text;

        /// <summary>
        /// Checks whether the fire button's canvas is enabled, not whether its object is active.
        /// </summary>
        private static bool FireButtonShown => Commands.Find("FireButtonCanvas").GetComponent<Canvas>().enabled;

        [Fact]
        public void MouseAim_ThePointerAimsTheOrb_ABoardClickFiresIt_KeysMakeTheKeyboardTheInputType()
        {
            BootToTheMenu();
            ToFirstBattle();
            Assert.Equal(InputType.Mouse, ControllerInputManager.primaryInputType);
            // Points on the left and right of the board give aim vectors with opposite x signs.
            // The fire button stays hidden while the mouse aims.
            Point(744, 432);
            Vector2 left = Aim;
            Point(1176, 432);
            Assert.True(left.x < 0f && Aim.x > 0f);
            Assert.False(FireButtonShown);

            // With the mouse as the input type, a board click fires at once.
            Press("Mouse0");
            Assert.Equal(BattleController.BattleState.AWAITING_SHOT_COMPLETION, BattleController.CurrentBattleState);
            EndShot();
            Assert.Equal(BattleController.BattleState.AWAITING_SHOT, BattleController.CurrentBattleState);

            // A key held half a second makes the keyboard the input type: the pointer no longer aims, the fire button shows.
            Press("Space", 40);
            Assert.Equal(InputType.Keyboard, ControllerInputManager.primaryInputType);
            Assert.True(FireButtonShown);
            // Moving the pointer gives the input type back to the mouse and hides the button
            // again.
            Point(744, 432);
            Assert.Equal(InputType.Mouse, ControllerInputManager.primaryInputType);
            Assert.False(FireButtonShown);
        }

        [Fact]
        public void ConfirmToFire_ABoardClickOnlyAims_TheFireButtonFires_TheSettingIsKept()
        {
            BootToTheMenu();
            Input("click OptionsButton");
            Input("frames 2");
            // One step right in control mode turns confirm-to-fire on, so the fire button shows
            // from the start of the battle.
            Input("click ControlModeRight");
            Input("click OptionsAccept");
            ToFirstBattle();
            Assert.True(FireButtonShown);

            Point(744, 432);
            // The click only aims, to the left. The state stays AWAITING_SHOT until FireButton is
            // clicked.
            Press("Mouse0");
            Assert.True(Aim.x < 0f);
            Assert.Equal(BattleController.BattleState.AWAITING_SHOT, BattleController.CurrentBattleState);
            Input("click FireButton");
            Input("frames 2");
            Assert.Equal(BattleController.BattleState.AWAITING_SHOT_COMPLETION, BattleController.CurrentBattleState);

            // Reload re-reads PlayerPrefs from storage, so the stored 1 shows that the Accept
            // wrote the setting.
            PlayerPrefs.Reload();
            Assert.Equal(1, PlayerPrefs.GetInt("ConfirmToFireSetting"));
        }

        [Fact]
        public void ShotDetails_ShowTheDrawnOrb_HideOnADiscard_ThenShowTheNext()
        {
            BootToTheMenu();
            ToFirstBattle();
            RectTransform mask = Commands.Find("ShotDetailsMask").GetComponent<RectTransform>();
            Assert.Equal("Orbs/stone_name (Orbs/level_short)", Text("OrbName"));
            Assert.Equal("2", Text("OrbDamage"));
            Input("frames 60");
            // After 60 frames the mask is open at 6.195 (to 2 decimals). A discard with Back
            // shrinks it below 6 within 10 frames, and 120 more frames open it again for the next
            // orb.
            Assert.Equal(6.195f, mask.sizeDelta.y, 2);

            Press("Confirm");
            EndShot();
            Press("Back");
            Input("frames 10");
            Assert.True(mask.sizeDelta.y < 6f);
            Input("frames 120");
            Assert.Equal(6.195f, mask.sizeDelta.y, 2);
            // The label then names the newly drawn orb, with its level, from its Attack.
            Assert.Equal(Ball.GetComponent<Battle.Attacks.Attack>().GetNameWithLevel(), Text("OrbName"));
        }

        [Fact]
        public void SpeedupBadge_ShowsTheAmountWhileSpedUp_HidesWhenOff()
        {
            BootToTheMenu();
            ToFirstBattle();
            TMP_Text badge = Commands.Find("SpeedupText").GetComponent<TMP_Text>();
            Assert.False(badge.enabled);
            // One press turns speedup on and shows x1.5; a second press turns it off and hides the
            // badge.
            Press("Speedup");
            Assert.True(badge.enabled);
            Assert.Equal("x1.5", badge.text);
            Press("Speedup");
            Assert.False(badge.enabled);
        }

        [Fact]
        public void Cursor_TargetsOverAnEnemy_AndReturnsOverTheBoard()
        {
            BootToTheMenu();
            ToFirstBattle();
            Texture2D ready = Object.FindObjectOfType<CursorManagement>().readyToShootCursor;
            Point(744, 432);
            // The cursor texture follows what is under the pointer: the ready cursor over the
            // board, the target cursor over the slime.
            Assert.Equal(ready, Cursor.CurrentTexture);
            Point(528, 756);
            Assert.Equal(Object.FindObjectOfType<CursorManagement>().targetCursor, Cursor.CurrentTexture);
            Point(744, 432);
            Assert.Equal(ready, Cursor.CurrentTexture);
        }
    }
}
