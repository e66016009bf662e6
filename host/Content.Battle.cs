// The battle's content: orbs with their shots, the navigation orb, the peg and bomb prefabs and the thrown bomb, the
// enemies with their attacks, the pegboard frame, the battles that the map offers and the relics that act in battle,
// as assets and prefabs of the game's own classes.
using System.Collections.Generic;
using Battle.Attacks;
using Battle.Attacks.AttackBehaviours;
using Battle.Enemies;
using Battle.Enemies.Attacks;
using Battle.PegBehaviour;
using Battle.StatusEffects;
using Data;
using Relics;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace Host
{
    public static partial class Content
    {
        private static GameObject _regularPeg;
        private static GameObject _bombPeg;

        public static GameObject RegularPegPrefab => _regularPeg;

        /// <summary>The orbs that a deck can hold, each level its own prefab.</summary>
        public static List<GameObject> Orbs { get; private set; }

        /// <summary>The orb shot in navigation, after a battle or in a room.</summary>
        public static GameObject NavigationOrb { get; private set; }

        /// <summary>The battle's pegboard layout (the board Forest1).</summary>
        public static PegLayout BattleLayout { get; private set; }

        /// <summary>The relics that act in battle.</summary>
        public static List<Relic> BattleRelics { get; private set; }

        public static StatusEffectData StatusEffectData { get; private set; }
        public static PlayerSfx PlayerSfx { get; private set; }

        /// <summary>The board's sounds: the peg hits, the bombs' fuse and explosion, the coins.</summary>
        public static PegSfx PegSfx { get; private set; }

        /// <summary>The bomb that the battle throws at the enemies for each bomb detonated in a shot.</summary>
        public static GameObject TossableBomb { get; private set; }

        /// <summary>The status effect icon that the player's and the enemies' icon managers show.</summary>
        public static GameObject StatusEffectIcon { get; private set; }

        /// <summary>A text that floats up and fades: damage numbers over the player and the enemies.</summary>
        public static GameObject FloatingText { get; private set; }

        /// <summary>The card that a killed enemy drops now and then; its animation's event starts its slide to the player.</summary>
        public static GameObject CardDrop { get; private set; }

        private static GameObject _battleAssetsOf;
        private static AttackSfx _attackSfx;
        private static EnemySfx _enemySfx;

        /// <summary>A placeholder sound of a tenth of a second.</summary>
        public static AudioClip Clip(string name)
        {
            return AudioClip.Create(name, 4410, 1, 44100, false);
        }

        /// <summary>
        /// The orbs: the stone (with its second level) and the spark first, as the starting deck takes them, then five of
        /// each rarity that a reward offers (the code makes the five offers of a reward different orbs of their rarity):
        /// the commons shoot the targeted enemy, the uncommons hit every enemy, the rares poison.
        /// </summary>
        private static IEnumerable<GameObject> MakeOrbs()
        {
            SharedBattleAssets();
            NavigationOrb = Prefab("NavigationOrb", go => Ball(go), "NavigationOrb");
            GameObject stone2 = ProjectileOrb("StoneOrb-Lvl2", "stone", 2, 3f, 5f, PachinkoBall.OrbRarity.NOT_PRESENT, 0);
            yield return ProjectileOrb("StoneOrb", "stone", 1, 2f, 4f, PachinkoBall.OrbRarity.COMMON, 0, stone2);
            yield return AllEnemiesOrb("SparkOrb", "spark", 1f, 3f, 0);
            yield return ProjectileOrb("PoisonOrb", "poison", 1, 1f, 3f, PachinkoBall.OrbRarity.RARE, 3);
            foreach ((string name, float damage, float crit) in new[] { ("Pebble", 2f, 3f), ("Flint", 1f, 5f), ("Gravel", 3f, 3f), ("Shale", 2f, 5f) })
            {
                yield return ProjectileOrb(name + "Orb", name.ToLowerInvariant(), 1, damage, crit, PachinkoBall.OrbRarity.COMMON, 0);
            }
            foreach ((string name, float damage, float crit) in new[] { ("Flare", 1f, 2f), ("Ember", 2f, 2f), ("Gust", 1f, 4f), ("Frost", 2f, 3f) })
            {
                yield return AllEnemiesOrb(name + "Orb", name.ToLowerInvariant(), damage, crit, 0);
            }
            foreach ((string name, int poison) in new[] { ("Venom", 2), ("Blight", 4), ("Nettle", 1) })
            {
                yield return ProjectileOrb(name + "Orb", name.ToLowerInvariant(), 1, 1f, 2f, PachinkoBall.OrbRarity.RARE, poison);
            }
            GameObject miasma = AllEnemiesOrb("MiasmaOrb", "miasma", 1f, 1f, 1);
            miasma.GetComponent<PachinkoBall>().orbRarity = PachinkoBall.OrbRarity.RARE;
            yield return miasma;
            yield return stone2;
        }

        /// <summary>An orb whose attack hits every enemy, through a shot whose animation events give the hit and the end.</summary>
        private static GameObject AllEnemiesOrb(string name, string locName, float damage, float crit, int poison)
        {
            return Prefab(name, go =>
            {
                var attack = Ball(go).AddComponent<SimpleAttack>();
                Attack(go, attack, locName, 1, damage, crit, null);
                go.GetComponent<PachinkoBall>().orbRarity = PachinkoBall.OrbRarity.UNCOMMON;
                Poison(go, poison);
                attack.shotPrefab = Prefab(name.Replace("Orb", "Shot"), shot =>
                {
                    var all = Child(shot, name.Replace("Orb", "ShotAll"));
                    all.AddComponent<SimpleShotAll>().AttackSfx = _attackSfx;
                    all.AddComponent<Animator>();
                    Scenes.ClipEvents(all, null, (0.3f, "HitPointReached"), (0.6f, "AttackAnimationEnded"));
                });
            }, "Orbs/" + name + ".prefab", "Orbs");
        }

        private static void Poison(GameObject orb, int poison)
        {
            if (poison > 0)
            {
                var onHit = orb.AddComponent<AddStatusEffectOnHit>();
                onHit.type = StatusEffectType.Poison;
                onHit.intensity = poison;
            }
        }

        private static void SharedBattleAssets()
        {
            // Made once per filling of the catalogue: the enemies, made first, need them as the orbs do.
            if (_battleAssetsOf == _prefabs)
            {
                return;
            }
            _battleAssetsOf = _prefabs;
            _attackSfx = Asset<AttackSfx>("AttackSfx");
            _attackSfx.SlowAttackClip = Clip("attack_slow");
            _attackSfx.FastAttackClip = Clip("attack_fast");
            _attackSfx.OnHitClip = Clip("attack_hit");
            _attackSfx.OnWhiffClip = Clip("attack_whiff");
            _enemySfx = Asset<EnemySfx>("EnemySfx");
            _enemySfx.DamagedClip = new[] { Clip("enemy_damaged") };
            _enemySfx.DeadClips = new[] { Clip("enemy_dead") };
            _enemySfx.MeleeAttackClip = Clip("enemy_melee");
            _enemySfx.RangedAttackClip = Clip("enemy_ranged");
            _enemySfx.SpecialClips = new[] { Clip("enemy_special") };
            PlayerSfx = Asset<PlayerSfx>("PlayerSfx");
            PlayerSfx.PlayerHitSfx = Clip("player_hit");
            PlayerSfx.PlayerDodgeSfx = Clip("player_dodge");
            PlayerSfx.ArmourBlockSfx = Clip("armour_block");
            PlayerSfx.ArmourBreakSfx = Clip("armour_break");
            PlayerSfx.LootRewardSfx = Clip("loot_reward");
            PegSfx = Asset<PegSfx>("PegSfx");
            PegSfx.RegularPegSfx = Clip("PegHit");
            PegSfx.CritPegSfx = Clip("CritPegHit");
            PegSfx.ResetPegSfx = Clip("ResetPegHit");
            PegSfx.BouncerSfx = Clip("BouncerHit");
            PegSfx.BombBeforeExplosionSfx = Clip("BombFuse");
            PegSfx.BombExplosionSfx = Clip("BombExplosion");
            PegSfx.CoinCollectedClips = new[] { Clip("CoinCollected") };
            StatusEffectData = Asset<StatusEffectData>("StatusEffectData");
            FloatingText = Prefab("FloatingText", go =>
            {
                go.AddComponent<RectTransform>();
                go.AddComponent<global::FloatingText>();
                Scenes.Ui<TextMeshProUGUI>("Text", go.transform);
            });
            StatusEffectIcon = Prefab("StatusEffectIcon", go =>
            {
                go.AddComponent<RectTransform>();
                Image image = go.AddComponent<Image>();
                go.AddComponent<FlashStatusEffectIcon>().icon = image;
                var icon = go.AddComponent<Battle.StatusEffects.StatusEffectIcon>();
                Scenes.Wire(icon, "_image", image);
                Scenes.Wire(icon, "_intensityText", Scenes.Ui<TextMeshProUGUI>("Intensity", go.transform));
                Scenes.Wire(icon, "_plusIcon", Scenes.Ui<Image>("Plus", go.transform));
            });
        }

        /// <summary>The parts of every orb: a body, a child named Sprite with its renderer, and the aim's sight line.</summary>
        private static GameObject Ball(GameObject go)
        {
            go.tag = "PachinkoBall";
            go.AddComponent<CircleCollider2D>().radius = 0.25f;
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<AudioSource>();
            var sprite = Child(go, "Sprite").AddComponent<SpriteRenderer>();
            var trajectory = go.AddComponent<TrajectorySimulation>();
            trajectory.sightLine = Child(go, "SightLine").AddComponent<LineRenderer>();
            trajectory.playerFire = go;
            Scenes.Wire(go.AddComponent<PachinkoBall>(), "_renderer", sprite);
            return go;
        }

        private static void Attack(GameObject orb, Attack attack, string locName, int level, float damage, float crit, GameObject nextLevel)
        {
            attack.locNameString = locName;
            attack.locDescStrings = new string[0];
            attack.Level = level;
            attack.DamagePerPeg = damage;
            attack.CritDamagePerPeg = crit;
            attack.NextLevelPrefab = nextLevel;
            if (nextLevel != null)
            {
                nextLevel.GetComponent<Attack>().PreviousLevelPrefab = orb;
            }
        }

        /// <summary>An orb whose attack is a shot at the targeted enemy, with a normal and a critical shot.</summary>
        private static GameObject ProjectileOrb(string name, string locName, int level, float damage, float crit,
            PachinkoBall.OrbRarity rarity, int poison, GameObject nextLevel = null)
        {
            return Prefab(name, go =>
            {
                var attack = Ball(go).AddComponent<ProjectileAttack>();
                Attack(go, attack, locName, level, damage, crit, nextLevel);
                go.GetComponent<PachinkoBall>().orbRarity = rarity;
                Poison(go, poison);
                string shot = name.Split('-')[0];
                Scenes.Wire(attack, "_shotPrefab", Shot(shot.Replace("Orb", "Shot")));
                Scenes.Wire(attack, "_criticalShotPrefab", Shot(shot.Replace("Orb", "CritShot")));
            }, "Orbs/" + name + ".prefab", "Orbs");
        }

        private static GameObject Shot(string name)
        {
            return Prefab(name, go =>
            {
                go.AddComponent<CircleCollider2D>().isTrigger = true;
                go.AddComponent<Rigidbody2D>();
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<ShotBehavior>().AttackSfx = _attackSfx;
            });
        }

        private static GameObject RegularPeg()
        {
            GameObject pegText = Prefab("PegText", go => go.AddComponent<TextMeshPro>());
            GameObject coin = Prefab("PegCoin", go =>
            {
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<Animator>();
                go.AddComponent<PegCoinOverlay>();
                Child(go, "CoinCount").AddComponent<TextMeshPro>();
            });
            GameObject coinParticles = Prefab("CoinParticles", go => go.AddComponent<ParticleSystem>());
            _regularPeg = Prefab("RegularPeg", go =>
            {
                go.tag = "Peg";
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<Animator>();
                var peg = go.AddComponent<global::RegularPeg>();
                peg.relicManager = RelicManager;
                peg.pegTextPrefab = pegText;
                peg.AddCoinParticles = coinParticles;
                Scenes.Wire(peg, "_persistantResetSprite", BlankSprite("reset_peg"));
                Scenes.Wire(peg, "_persistantCritSprite", BlankSprite("crit_peg"));
                Scenes.Wire(peg, "pegCoinOverlayPrefab", coin.GetComponent<PegCoinOverlay>());
                Scenes.Wire(peg, "_collider", PegCollider(go, false, true));
                Scenes.Wire(peg, "_trigger", PegCollider(go, true, true));
                Scenes.Wire(peg, "_poppedPegTrigger", PegCollider(go, true, false));
                Scenes.Wire(peg, "_poppedPegCollider", PegCollider(go, false, false));
                Scenes.Wire(peg, "_specialPegCollider", PegCollider(go, false, false));
            }, "RegularPeg");
            return _regularPeg;
        }

        /// <summary>
        /// The bomb peg (served as "Bomb", where the pegboard's bombs are loaded from): its first hit lights it, its
        /// second detonates it, and the battle throws a tossable bomb for each one detonated.
        /// </summary>
        private static void BombPeg()
        {
            _bombPeg = Prefab("Bomb", go =>
            {
                go.tag = "Peg";
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<Animator>();
                go.AddComponent<AudioSource>();
                go.AddComponent<CircleCollider2D>().radius = 0.3f;
                var bomb = go.AddComponent<Bomb>();
                bomb.relicManager = RelicManager;
                Scenes.Wire(bomb, "_pegSfx", PegSfx);
                Scenes.Wire(bomb, "_explodeMaterial", new PhysicsMaterial2D { name = "BombExplode", bounciness = 1f });
                Scenes.Wire(bomb, "_bombDetonationSfx", Clip("BombDetonation"));
            }, "Bomb");
            TossableBomb = Prefab("TossableBomb", go =>
            {
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<Animator>();
                go.AddComponent<AudioSource>();
                go.AddComponent<Rigidbody2D>();
                go.AddComponent<CircleCollider2D>().radius = 0.3f;
                go.AddComponent<BombLob>();
            });
        }

        private static Collider2D PegCollider(GameObject peg, bool trigger, bool enabled)
        {
            var collider = peg.AddComponent<CircleCollider2D>();
            collider.radius = 0.2f;
            collider.isTrigger = trigger;
            collider.enabled = enabled;
            return collider;
        }

        /// <summary>
        /// An enemy: body, animator, sound, a trigger collider that shots enter, the targeting marker and a canvas with
        /// its health bar. A melee enemy walks up to the player; a ranged one stays and shoots.
        /// </summary>
        public static readonly Dictionary<string, GameObject> Enemies = new Dictionary<string, GameObject>();

        private static GameObject Enemy(string name, float health, float damage, bool ranged = false)
        {
            SharedBattleAssets();
            GameObject projectile = ranged ? Prefab(name + "Projectile", go =>
            {
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<StraightProjectile>().Speed = 10f;
            }) : null;
            GameObject prefab = Prefab(name, go =>
            {
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<Animator>();
                go.AddComponent<AudioSource>();
                var body = go.AddComponent<BoxCollider2D>();
                body.isTrigger = true;
                body.size = new Vector2(1f, 1f);
                Enemy enemy = ranged ? go.AddComponent<Enemy>() : go.AddComponent<WalkEnemy>();
                enemy.locKey = name.ToLowerInvariant() + EnemyData.NAME_SUFFIX;
                enemy.StartingHealth = health;
                enemy.StartingHealthFirstCruciball = health;
                enemy.DamagePerMeleeAttack = damage;
                enemy.DamagePerRangedAttack = damage;
                enemy.IsOnlyRanged = ranged;
                enemy.AttackRange = ranged ? 7 : 1;
                enemy.Projectile = projectile;
                var attack = Asset<EnemyAttack>(name + "Attack");
                attack.AttackRange = ranged ? 7 : 1;
                Scenes.Wire(enemy, "_enemyAttack", attack);
                Scenes.Wire(enemy, "_enemySfx", _enemySfx);
                Scenes.Wire(enemy, "_cruciballManager", CruciballManager);
                Scenes.Wire(enemy, "_meleeAppliedStatusEffects", new StatusEffect[0]);
                if (ranged)
                {
                    Scenes.ClipEvents(go, attack.RangedAttackAnimation, (0.3f, "AnimationHasFinished"));
                }
                else
                {
                    Scenes.ClipEvents(go, attack.MeleeAttackTrigger, (0.3f, "MeleeAttackMadeContact"));
                }

                GameObject targeting = Child(go, "TargetingUI");
                targeting.AddComponent<RectTransform>();
                targeting.AddComponent<TargetingUI>();
                Child(targeting, "TargetBox").SetActive(false);
                Canvas canvas = Scenes.Ui<Canvas>("EnemyCanvas", go.transform);
                Slider slider = Scenes.Ui<Slider>("HealthBar", canvas.transform);
                slider.value = 1f;
                enemy.HealthBarObj = slider.gameObject;
                Scenes.Wire(slider.gameObject.AddComponent<UpdateSlider>(), "_slider", slider);
                Scenes.Wire(enemy, "_healthText", Scenes.Ui<TextMeshProUGUI>("HealthText", slider.transform));
                var floating = Object.Instantiate(FloatingText, canvas.transform);
                floating.name = "FloatingText";
                floating.SetActive(false);
                StatusIcons(canvas.transform, false);
            }, "Enemies/" + name + ".prefab", "Enemies");
            Enemies[name] = prefab;
            return prefab;
        }

        /// <summary>The row of status effect icons of the player or an enemy.</summary>
        public static StatusEffectIconManager StatusIcons(Transform parent, bool onPlayer)
        {
            var icons = Scenes.Ui<StatusEffectIconManager>("StatusEffects", parent);
            icons.isOnPlayer = onPlayer;
            icons.horizontalContainer = icons.transform;
            Scenes.Wire(icons, "_statusEffectIconPrefab", StatusEffectIcon);
            return icons;
        }

        static partial void FillBattle()
        {
            BattleLayout = Asset<PegLayout>("Forest1Layout");
            BattleLayout.PegLayoutData = new AssetReference("Forest1");
            BattleLayout.BallStartingPosition = new Vector2(0f, 4f);
            BattleRelics = new List<Relic>
            {
                BattleRelic("ballwark_start", RelicEffect.START_WITH_BALLWARK),
                BattleRelic("poison_attacks", RelicEffect.ATTACKS_DEAL_POISON),
                BattleRelic("sharp_stones", RelicEffect.INCREASE_STRENGTH_SMALL),
            };
            RelicManager.globalRelics?.relics?.AddRange(BattleRelics);
            CardDrop = Prefab("CardDrop", go =>
            {
                go.AddComponent<SpriteRenderer>();
                go.AddComponent<Battle.Enemies.Polish.CardDropAnimation>();
                Scenes.ClipEvents(go, null, (0.5f, "DoAnimation"));
            });
        }

        /// <summary>
        /// Gives a battle of the map its board and its enemies (by name, each at its slot, the melee ones walking up to
        /// the player from there), unless it has them.
        /// </summary>
        public static void FillBattle(MapDataBattle battle, params (string enemy, int slot)[] starters)
        {
            if (battle == null || battle.pegLayout != null)
            {
                return;
            }
            battle.pegLayout = BattleLayout;
            battle.NumberOfSlots = 7;
            battle.waveGroups ??= new WaveGroup[0];
            battle.battleDoodads ??= new GameObject[0];
            battle.starterSpawns = new List<StarterSpawn>();
            foreach ((string enemy, int slot) in starters)
            {
                var spawn = Asset<SpawnData>(battle.name + "-" + enemy + slot);
                spawn.enemyAssetReference = new AssetReferenceGameObject("Enemies/" + enemy + ".prefab");
                battle.starterSpawns.Add(new StarterSpawn { spawnData = spawn, slot = slot, spawnerType = WaveGroup.WaveType.GROUND });
            }
        }

        private static Relic BattleRelic(string locKey, RelicEffect effect)
        {
            var relic = Asset<Relic>(locKey);
            relic.locKey = locKey;
            relic.effect = effect;
            relic.globalRarity = RelicRarity.COMMON;
            relic.useSfx = Clip(locKey);
            return relic;
        }
    }
}
