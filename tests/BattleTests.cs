using System.Linq;
using Battle;
using Battle.Attacks;
using Battle.Enemies;
using Battle.StatusEffects;
using Currency;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The battle, played from the start: a new run (its seed set, as the seed editor sets it, so that the deck's order
    /// and the special pegs are the same each time), the map's walk to its first battle, then the shots.
    /// </summary>
    public class BattleTests : World
    {
        /// <summary>A seed whose run draws a stone first and offers the starting-ballwark relic.</summary>
        private static BattleController Battle => UnityEngine.Object.FindObjectOfType<BattleController>();

        /// <summary>The drawn orb (the ball armed at the top of the board).</summary>
        private static GameObject Ball => Battle.activePachinkoBall;

        private static Enemy EnemyNamed(string name) => UnityEngine.Object.FindObjectsOfType<Enemy>().First(e => e.name == name);

        private void Hit(params string[] pegs)
        {
            string ball = Ball.name;
            foreach (string peg in pegs)
            {
                Input("hit " + ball + " " + peg);
            }
        }

        /// <summary>The ball falls into the bottom; a shot orb's shot then reaches the target.</summary>
        private void EndShot(string target)
        {
            Input("enter " + Ball.name + " Bottom");
            Input("frames 60");
            ShotBehavior shot = UnityEngine.Object.FindObjectsOfType<ShotBehavior>().FirstOrDefault(s => s.isActiveAndEnabled);
            if (shot != null)
            {
                Input("enter " + shot.name + " " + target);
            }
            Input("frames 300");
        }

        /// <summary>Pegs that a hit would pop and count as regular ones.</summary>
        private static string[] RegularPegs(int count) => UnityEngine.Object.FindObjectsOfType<Peg>()
            .Where(p => p.gameObject.scene.name == SceneManager.GetActiveScene().name && p.pegType == Peg.PegType.REGULAR && !p.IsDisabled())
            .Select(p => p.name).OrderBy(n => n).Take(count).ToArray();

        private static string PegOfType(Peg.PegType type) => UnityEngine.Object.FindObjectsOfType<Peg>()
            .First(p => p.gameObject.scene.name == SceneManager.GetActiveScene().name && p.pegType == type).name;

        /// <summary>Fires the drawn orb, which hits the pegs, falls into the bottom, and (a shot orb) shoots the target.</summary>
        private void Shoot(string target, params string[] pegs)
        {
            Press("Confirm");
            Hit(pegs);
            EndShot(target);
        }

        [Fact]
        public void Shot_AimsAndFires_PegHitsCountTheCritAndTheCoins_TheBottomStartsTheAttack()
        {
            BootToTheMenu();
            ToFirstBattle();
            Assert.Equal("StoneOrb(Clone)(Clone)", Ball.name);
            Vector2 aim = Ball.GetComponent<PachinkoBall>().aimVector;
            Press("Horizontal", 10);
            Assert.NotEqual(aim, Ball.GetComponent<PachinkoBall>().aimVector);
            int gold = CurrencyManager.Instance.GoldAmount;
            int coins = new[] { PegOfType(Peg.PegType.CRIT) }.Concat(RegularPegs(2)).Sum(peg => Commands.Find(peg).GetComponent<Peg>().NumCoins());

            Press("Confirm");
            Assert.Equal(BattleController.BattleState.AWAITING_SHOT_COMPLETION, BattleController.CurrentBattleState);
            string crit = PegOfType(Peg.PegType.CRIT);
            string[] regular = RegularPegs(2);
            Hit(crit, regular[0], regular[1]);
            Input("frames 60");
            Assert.Equal(gold + coins, CurrencyManager.Instance.GoldAmount);
            Assert.Equal(2, Battle.NumPegsHit);
            Assert.True(BattleController.criticalActive);

            Input("enter " + Ball.name + " Bottom");
            Input("frames 60");
            Assert.Equal(BattleController.BattleState.ATTACKING, BattleController.CurrentBattleState);
            Assert.True(Commands.Find("StoneCritShot(Clone)").activeInHierarchy);
        }

        [Fact]
        public void Attack_DamagesTheEnemiesByThePegsDamage_AnEnemyAtZeroDies()
        {
            BootToTheMenu();
            ToFirstBattle();
            Enemy slime = EnemyNamed("Slime(Clone)");
            // A stone at the targeted slime: two regular pegs at the crit's 4 each.
            string[] regular = RegularPegs(2);
            Shoot("Slime(Clone)", PegOfType(Peg.PegType.CRIT), regular[0], regular[1]);
            Assert.Equal(12f, slime.CurrentHealth);

            // The next stone: six regular pegs at 2 each leave the slime at 0.
            Assert.Equal("StoneOrb(Clone)(Clone)", Ball.name);
            Shoot("Slime(Clone)", RegularPegs(6));
            Assert.Equal(0f, slime.CurrentHealth);
            Assert.False(slime.gameObject.activeSelf);
            Assert.DoesNotContain(slime, UnityEngine.Object.FindObjectOfType<EnemyManager>().Enemies);
        }

        [Fact]
        public void Bombs_TheSecondHitDetonates_OnlyTheDetonatedBombIsThrown_ItsExplosionHitsEveryEnemy()
        {
            BootToTheMenu();
            ToFirstBattle();
            Enemy[] enemies = UnityEngine.Object.FindObjectOfType<EnemyManager>().Enemies.ToArray();
            Press("Confirm");
            Hit("Bomb0", "Bomb1", "Bomb1");
            var lit = Commands.Find("Bomb0").GetComponent<Bomb>();
            var detonated = Commands.Find("Bomb1").GetComponent<Bomb>();
            Assert.Equal(1, lit.HitCount);
            Assert.False(lit.detonated);
            Assert.True(detonated.detonated);
            Assert.Equal("BombExplosion", LastPlayed("Bomb1"));

            Input("enter " + Ball.name + " Bottom");
            Input("frames 60");
            Assert.Single(UnityEngine.Object.FindObjectsOfType<BombLob>());
            Input("hit TossableBomb(Clone) Ground");
            Input("frames 300");

            // The bomb's 50 is more than either enemy has: the battle is won, its rewards offered.
            Assert.All(enemies, enemy => Assert.Equal(0f, enemy.CurrentHealth));
            Assert.Equal(1, Battle.bombsThrownThisBattleRegular);
            Assert.Equal(1, lit.HitCount);
            Assert.NotNull(GameObject.Find("SkipButton"));
        }

        [Fact]
        public void EnemyTurn_TheSlimeWalksUp_TheBatShoots_ThePlayersHealthFalls()
        {
            BootToTheMenu();
            ToFirstBattle();
            float slimeX = EnemyNamed("Slime(Clone)").transform.position.x;
            Shoot("Slime(Clone)", RegularPegs(1));
            Assert.True(EnemyNamed("Slime(Clone)").transform.position.x < slimeX);
            Assert.Equal(97f, Content.PlayerHealth.Value);
            Assert.Equal(BattleController.BattleState.AWAITING_SHOT, BattleController.CurrentBattleState);
        }

        [Fact]
        public void Relic_StartingBallwark_TakesTheBatsShotInsteadOfHealth()
        {
            BootToTheMenu();
            ToFirstBattle("ballwark_start");
            var status = Commands.Find("Player").GetComponent<PlayerStatusEffectController>();
            Assert.Equal(6, status.EffectStrength(StatusEffectType.Ballwark));

            Shoot("Slime(Clone)", RegularPegs(1));

            Assert.Equal(100f, Content.PlayerHealth.Value);
            Assert.Equal(3, status.EffectStrength(StatusEffectType.Ballwark));
        }

        [Fact]
        public void StatusEffect_PoisonFromAttacks_HurtsTheEnemyAtTheEndOfItsTurnAndWearsOff()
        {
            BootToTheMenu();
            ToFirstBattle("poison_attacks", "1212121212");
            Enemy slime = EnemyNamed("Slime(Clone)");

            Shoot("Slime(Clone)", RegularPegs(1));

            // The stone dealt its 2; the poison's one stack took 1 more at the end of the enemies' turn.
            Assert.Equal(17f, slime.CurrentHealth);
            Assert.Equal(0, slime.GetEffectIntensity(StatusEffectType.Poison));
        }

        /// <summary>
        /// Shoots the first enemy, with eight regular pegs and the refresh peg (which brings the popped pegs back) a
        /// shot, until the battle is won.
        /// </summary>
        private void WinBattle()
        {
            for (int shot = 0; shot < 10 && BattleController.CurrentBattleState != BattleController.BattleState.AWAITING_POST_BATTLE_CONTROLLER; shot++)
            {
                CloseTutorial();
                Shoot(UnityEngine.Object.FindObjectOfType<EnemyManager>().Enemies[0].name, RegularPegs(8).Append(PegOfType(Peg.PegType.RESET)).ToArray());
            }
        }

        [Fact]
        public void Win_TheRewardsAreOffered_TheChosenOrbJoinsTheDeck_TheNavigationShotReturnsToTheMap()
        {
            BootToTheMenu();
            ToFirstBattle();
            WinBattle();
            Assert.Equal(BattleController.BattleState.AWAITING_POST_BATTLE_CONTROLLER, BattleController.CurrentBattleState);
            foreach (string option in new[] { "HealButton", "NewOrb1", "NewOrb2", "NewOrb3", "UpgradeButton", "SkipButton" })
            {
                Assert.True(Commands.Find(option).activeInHierarchy, option);
            }
            int deckSize = DeckManager.completeDeck.Count;
            int gold = CurrencyManager.Instance.GoldAmount;
            GameObject offered = Commands.Find("NewOrb1").GetComponent<PeglinUI.PostBattle.UpgradeOption>().SpecifiedOrb;

            Input("click NewOrb1");
            Input("frames 5");
            Input("click OrbConfirm");
            Input("frames 5");
            Assert.Equal(deckSize + 1, DeckManager.completeDeck.Count);
            Assert.Contains(DeckManager.completeDeck, orb => orb.name == offered.name);
            Assert.Equal(gold - 25, CurrencyManager.Instance.GoldAmount);

            Input("click SkipButton");
            Input("frames 200");
            Assert.Equal(BattleController.BattleState.NAVIGATION, BattleController.CurrentBattleState);
            Press("Confirm");
            Input("enter NavigationOrb(Clone) Slot4");
            Input("frames 300");
            Assert.Equal("ForestMap", SceneManager.GetActiveScene().name);
            Assert.Equal(StaticGameData.currentNode.ChildNodes.Length - 1, StaticGameData.chosenNextNodeIndex);
        }

        [Fact]
        public void Loss_AtZeroHealth_TheGameOverShows_TheRunsSaveIsDeleted_ItsButtonLoadsTheRunSummary()
        {
            BootToTheMenu();
            ToFirstBattle();
            Assert.True(SaveManager.Instance.HasRunSaveData());
            // Turns that miss leave the player at 2 health; the enemies' next attack ends the run.
            LoseTheBattle(2f);
            Assert.Equal(2f, Content.PlayerHealth.Value);

            Shoot("Slime(Clone)", RegularPegs(1));

            Assert.Equal(0f, Content.PlayerHealth.Value);
            Assert.True(Commands.Find("GameOver").activeInHierarchy);
            Assert.False(SaveManager.Instance.HasRunSaveData());
            Input("click GameOverContinue");
            Input("frames 120");
            Assert.Equal("RunSummary", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void Deck_TheDrawnOrbsFollowTheDeck_ADiscardDrawsTheNextAsTheDiscardsAllow()
        {
            BootToTheMenu();
            ToFirstBattle();
            string next = Content.DeckManager.shuffledDeck.Peek().name + "(Clone)";
            Shoot("Slime(Clone)", RegularPegs(1));
            Assert.Equal(next, Ball.name);

            next = Content.DeckManager.shuffledDeck.Peek().name + "(Clone)";
            int left = Content.DeckManager.shuffledDeck.Count;
            Press("Back");
            Input("frames 60");
            Assert.Equal(1, Battle.NumShotsDiscarded);
            Assert.Equal(next, Ball.name);
            Assert.Equal(left - 1, Content.DeckManager.shuffledDeck.Count);

            // One discard a turn: a second is refused and the drawn orb stays.
            GameObject drawn = Ball;
            Press("Back");
            Input("frames 60");
            Assert.Same(drawn, Ball);
            Assert.Equal("1/1", Commands.Find("DiscardCount").GetComponent<TMPro.TMP_Text>().text);
        }
    }
}
