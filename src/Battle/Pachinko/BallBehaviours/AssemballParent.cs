/*
 * An orb whose look and attack depend on which assemball colour pieces it has collected, kept as
 * combined flags in assemballComponents. TryApplyComponent adds a piece once and passes the new
 * set to the sibling AssemballAttack. It also unlocks an achievement when the set covers ALL. The
 * sprite is composed at runtime by layering each collected colour's texture over a base frame on a
 * new 16×16 texture. This happens when the ball is initialised and again on every read of the
 * sprite property.
 */
using Battle.Attacks;
using Peglin.Achievements;
using Relics;
using UnityEngine;
using Battle;
using Battle.Pachinko;
using Battle.StatusEffects;

namespace Battle.Pachinko.BallBehaviours
{
    public class AssemballParent : PachinkoBall
    {
        public Texture2D baseFrame;
        public Texture2D redSprite;
        public Texture2D greenSprite;
        public Texture2D yellowSprite;
        public Texture2D whiteSprite;
        public Texture2D pinkSprite;

        public AssemballType assemballComponents;
        private AssemballAttack _attack;
        private Sprite _sprite;

        /// <summary>
        /// Each read builds a fresh texture and sprite instead of returning _sprite, so every read
        /// allocates.
        /// </summary>
        public override Sprite sprite
        {
            get { return BuildSprite(assemballComponents); }
        }

        public override void Init(RelicManager relicManager, Vector2 previousAimDir, PredictionManager predictionManager, PlayerStatusEffectController playerStatusEffectController)
        {
            base.Init(relicManager, previousAimDir, predictionManager,playerStatusEffectController);

            // Runs after base initialisation so that the child renderer shows the piece set the
            // ball starts with.
            GetComponentInChildren<SpriteRenderer>().sprite = BuildSprite(assemballComponents);
        }

        public Sprite BuildSprite(AssemballType assemballType)
        {
            // Every source texture is sampled with GetPixel, which requires it to be readable on
            // the CPU.
            Texture2D spriteTex = new Texture2D(16, 16, TextureFormat.ARGB32, false);
            // At 8 pixels per unit, the 16-pixel sprite is 2 world units across, with its pivot at
            // the centre.
            _sprite = Sprite.Create(spriteTex, new Rect(0.0f, 0.0f, 16, 16), new Vector2(0.5f, 0.5f),8f);
            spriteTex.filterMode = FilterMode.Point;

            for (int x = 0; x < spriteTex.width; x++)
            {
                for (int y = 0; y < spriteTex.height; y++)
                {
                    // The layer order is fixed: clear, frame, red, pink, yellow, green, white. An
                    // opaque pixel in a later layer overwrites one from an earlier layer.
                    spriteTex.SetPixel(x, y, Color.clear);
                    SetPixelFromTexture(x, y, spriteTex, baseFrame);

                    if (assemballType.HasFlag(AssemballType.RED))
                    {
                        SetPixelFromTexture(x, y, spriteTex, redSprite);
                    }
                    if (assemballType.HasFlag(AssemballType.PINK))
                    {
                        SetPixelFromTexture(x, y, spriteTex, pinkSprite);
                    }
                    if (assemballType.HasFlag(AssemballType.YELLOW))
                    {
                        SetPixelFromTexture(x, y, spriteTex, yellowSprite);
                    }
                    if (assemballType.HasFlag(AssemballType.GREEN))
                    {
                        SetPixelFromTexture(x, y, spriteTex, greenSprite);
                    }
                    if (assemballType.HasFlag(AssemballType.WHITE))
                    {
                        SetPixelFromTexture(x, y, spriteTex, whiteSprite);
                    }
                }
            }
            // Apply uploads all the SetPixel edits; until it runs, the sprite does not show them.
            spriteTex.Apply();

            return _sprite;
        }

        /// <summary>
        /// Copies a pixel only when the overlay's alpha is above zero, so fully transparent overlay
        /// pixels leave lower layers visible. A partially transparent pixel replaces the one below
        /// rather than blending with it.
        /// </summary>
        private void SetPixelFromTexture(int x, int y, Texture2D final, Texture2D overlay)
        {
            Color c = overlay.GetPixel(x, y);
            if (c.a > 0)
            {
                final.SetPixel(x, y, c);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when every bit of type is already set. Otherwise it
        /// ORs the bits in and pushes the combined set to the attack.
        /// </summary>
        public bool TryApplyComponent(AssemballType type)
        {
            if(assemballComponents.HasFlag(type))
            {
                return false;
            }
            this.assemballComponents |= type;
            // The attack component is looked up on the first successful apply and then cached.
            if(_attack == null)
            {
                _attack = GetComponent<AssemballAttack>();
            }
            _attack.SetComponents(assemballComponents);

            // HasFlag(ALL) is true only when every bit of ALL is present, so the achievement fires
            // once the set is complete.
            if(assemballComponents.HasFlag(AssemballType.ALL))
            {
                AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.ASSEMBLE_ASSEMBALL]);
            }

            return true;
        }
    }
}
