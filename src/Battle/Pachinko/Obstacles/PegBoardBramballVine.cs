/*
 * A vine stretched between two pegs that traps firing orbs and releases them as multiballs when it
 * is destroyed. Initialize places, rotates and sizes the line and colliders between the pegs. A
 * firing real orb that touches the vine is recorded as an OrbCaughtInVine child, requests 1 point
 * of damage to the player unless exempt, and is destroyed. An orb carrying BreakVines destroys the
 * vine instead. DestroyVine unlinks the pegs, spawns one multiball per trapped orb through the
 * active orb, lowers Thorned by 1 and raises a static event.
 */
using Battle.StatusEffects;
using System.Collections.Generic;
using UnityEngine;

namespace Battle.Pachinko.Obstacles
{
    public class PegBoardBramballVine : MonoBehaviour, IUpdateableBySimulation
    {
        /// <summary>
        /// Size data for one preset orb prefab, compared against each trapped orb to decide its
        /// preset size.
        /// </summary>
        private struct OrbSizeStats
        {
            public Vector3 localScale;
            public Vector3 spriteScale;
            public float PPU;
            public float colliderRadius;
            public Sprite sprite;

            public OrbSizeStats(Vector3 localScale, Vector3 spriteScale, float PPU, float colliderRadius, Sprite sprite)
            {
                this.localScale = localScale;
                this.spriteScale = spriteScale;
                this.PPU = PPU;
                this.colliderRadius = colliderRadius;
                this.sprite = sprite;
            }
        }

        public delegate void BramballVineDestroyed(PegBoardBramballVine vine);
        /// <summary>
        /// Both static events start as empty delegates, so raising them needs no listeners.
        /// </summary>
        public static BramballVineDestroyed OnBramballVineDestroyed = vine => { };

        public delegate void VineMutliballCreated();
        public static VineMutliballCreated OnVineMutliballCreated = () => { };

        /// <summary>
        /// Attack name whose trapped orb is always treated as the regular preset size.
        /// </summary>
        private const string GOLD_PEG_LOC_NAME = "gold_peg";
        private const float COLLIDER_WIDTH = 0.12f;
        /// <summary>
        /// Subtracted from the peg-to-peg distance so the box stops 0.25 short at each end. For
        /// example, pegs 3 units apart give a box 2.5 long and 0.12 wide.
        /// </summary>
        private const float COLLIDER_LENGTH_OFFSET = 0.5f;

        public List<Material> vineMaterials = new List<Material>();
        public float randomVineMultiballSpawnXVel = 50f;

        [HideInInspector]
        public PlayerStatusEffectController playerStatusEffectController;
        [HideInInspector]
        public BattleController battleController;

        /// <summary>
        /// Static and filled only by the first vine to wake, so every vine shares the sizes taken
        /// from that vine's prefab list. Sizes are indexed by OrbSize, so the list must be ordered
        /// small, regular, large.
        /// </summary>
        private static List<OrbSizeStats> _vineMultiballOrbSizeStats = null;
        public List<GameObject> vineMultiballObjects;
        public GameObject bramball;
        public GameObject orbCaughtInVinePrefab;

        private BoxCollider2D _boxCollider2D;
        /// <summary>
        /// Assigned in the editor; Initialize gives it the same size as the solid box.
        /// </summary>
        public BoxCollider2D _triggerBoxCollider2D;
        private LineRenderer _lineRenderer;
        /// <summary>
        /// Trapped orbs in the order they were caught; DestroyVine spawns one multiball for each
        /// entry.
        /// </summary>
        public List<OrbCaughtInVine> allOrbsCaughtInVine = new List<OrbCaughtInVine>();

        private string _bramballLocNameString;

        private bool _isDummy;

        private Peg _peg1, _peg2;

        private void Awake()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            _boxCollider2D = GetComponent<BoxCollider2D>();
            // Cached so that trapped orbs can be recognised as bramballs by comparing attack
            // names.
            _bramballLocNameString = bramball.GetComponent<Battle.Attacks.Attack>().locNameString;

            if (_vineMultiballOrbSizeStats == null)
            {
                _vineMultiballOrbSizeStats = new List<OrbSizeStats>();
                foreach(GameObject pachinkoBall in vineMultiballObjects)
                {
                    SpriteRenderer sr = pachinkoBall.GetComponentInChildren<SpriteRenderer>();
                    // Records the local scale, child sprite scale, pixels per unit, collider
                    // radius and sprite. Each prefab therefore needs a child SpriteRenderer with a
                    // sprite and a CircleCollider2D.
                    _vineMultiballOrbSizeStats.Add(new OrbSizeStats(pachinkoBall.transform.localScale, sr.transform.localScale, sr.sprite.pixelsPerUnit, pachinkoBall.GetComponent<CircleCollider2D>().radius, sr.sprite));
                }
            }
        }

        public void Initialize(Peg peg1, Peg peg2)
        {
            _peg1 = peg1;
            _peg2 = peg2;

            Vector3 peg1Pos = _peg1.transform.position;
            // Long pegs are anchored at their centre, not at their transform position.
            if (_peg1 is LongPeg)
            {
                peg1Pos = _peg1.GetCenterOfPeg();
            }
            Vector3 peg2Pos = _peg2.transform.position;
            if (_peg2 is LongPeg)
            {
                peg2Pos = _peg2.GetCenterOfPeg();
            }

            _lineRenderer.SetPosition(0, peg1Pos);
            _lineRenderer.SetPosition(1, peg2Pos);

            // The transform sits at the midpoint, rotated so that its local up axis points from
            // peg1 to peg2. For example, peg2 directly to the right of peg1 gives -90 degrees.
            transform.position = (peg1Pos + peg2Pos) / 2;
            Vector3 localSpaceDir = peg2Pos - peg1Pos;

            transform.eulerAngles = new Vector3(0f, 0f, Vector3.SignedAngle(new Vector3(0f, 1f, 0f), localSpaceDir, new Vector3(0f, 0f,1f)));


            float recieverDistance = (peg1Pos - peg2Pos).magnitude;

            _lineRenderer.material = vineMaterials[Random.Range(0, vineMaterials.Count -1)];
            // eulerAngles.z reads back in the range 0 to 360, so the first factor is 1. The
            // texture is therefore mirrored on both axes only when peg1 is to the left of peg2.
            _lineRenderer.material.mainTextureScale *= Mathf.Sign(transform.eulerAngles.z)
                * Mathf.Sign(peg1Pos.x - peg2Pos.x);

            _boxCollider2D.size = new Vector2(COLLIDER_WIDTH, recieverDistance - COLLIDER_LENGTH_OFFSET);
            _triggerBoxCollider2D.size = _boxCollider2D.size;

            // Signals that the pegboard changed; the null-conditional skips the call when nothing
            // is subscribed.
            PredictionManager.RequestSimulationPegboardUpdate?.Invoke();
        }

        /// <summary>
        /// A BreakVines orb destroys the vine if it is real and is never trapped. Every other
        /// collider is passed to HandlePachinkoCollision.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collision)
        {
            PachinkoBall ball = collision.gameObject.GetComponent<PachinkoBall>();
            if (ball != null && ball.TryGetComponent(out BreakVines _))
            {
                if (!ball.IsDummy)
                {
                    DestroyVine();
                }
            }
            else
            {
                HandlePachinkoCollision(collision);
            }
        }

        public void HandlePachinkoCollision(Collider2D collision)
        {
            PachinkoBall ball = collision.gameObject.GetComponent<PachinkoBall>();
            if (ball != null)
            {
                // Only real orbs that are firing get trapped. A dummy orb touching a dummy vine
                // reports its own destruction at its position and is marked as collided.
                if(!ball.IsDummy && ball.IsFiring())
                {
                    // Steps in order: record the orb, request PEG damage unless exempt, destroy
                    // the real orb, then raise the multiball-created event.
                    OrbCaughtInVine newOrb = CreateNewOrbCaughtInVineObject(ball);
                    allOrbsCaughtInVine.Add(newOrb);

                    if (ball.GetComponent<NoDamageOnCollideWithBramballVine>() == null)
                    {
                        PlayerHealthController.OnExternalDamageRequested?.Invoke(1f, PlayerHealthController.DamageSource.PEG);
                    }
                    ball.StartDestroy();
                    OnVineMutliballCreated?.Invoke();
                }
                else if(_isDummy && ball.IsDummy)
                {
                    ball.OnPachinkoBallDummyDestroyed.Invoke(ball.transform.position);
                    ball.HasDummyCollided = true;
                }
            }
        }

        /// <summary>
        /// Builds the child marker for a trapped orb. It copies the orb's scales, pixels per unit
        /// and collider radius, and sorts it into a preset size.
        /// </summary>
        private OrbCaughtInVine CreateNewOrbCaughtInVineObject(PachinkoBall pBall)
        {
            GameObject newOrbGameObject = Instantiate(orbCaughtInVinePrefab);
            OrbCaughtInVine newOrbCaughtInVine = newOrbGameObject.GetComponent<OrbCaughtInVine>();
            // Named from the count before this orb is added, so names run orbCaughtInVine0,
            // orbCaughtInVine1, and so on.
            newOrbGameObject.name = "orbCaughtInVine" + allOrbsCaughtInVine.Count;

            newOrbGameObject.transform.position = pBall.transform.position;
            // Parenting under the vine means the marker is destroyed along with the vine.
            newOrbGameObject.transform.parent = this.transform;

            Attacks.Attack pBallAttack = pBall.gameObject.GetComponent<Attacks.Attack>();
            SpriteRenderer pBallSpriteRenderer = pBall.GetComponentInChildren<SpriteRenderer>();
            Vector3 pBallLocalScale = pBall.transform.localScale;
            Vector3 pBallSpriteScale = pBallSpriteRenderer.transform.localScale;
            float pBallSpritePPU = pBallSpriteRenderer.sprite.pixelsPerUnit;
            // Uses the regular preset radius when the orb has no CircleCollider2D.
            float pBallColliderRadius = _vineMultiballOrbSizeStats[1].colliderRadius;
            if(pBall.TryGetComponent(out CircleCollider2D collider))
            {
                pBallColliderRadius = collider.radius;
            }

            OrbCaughtInVine.OrbSize orbSize = GetOrbSize(pBallLocalScale, pBallSpriteScale, pBallSpritePPU, pBallColliderRadius);

            // CUSTOM orbs show the regular preset's sprite; preset sizes show their own preset's
            // sprite.
            Sprite sprite = _vineMultiballOrbSizeStats[1].sprite;
            if (orbSize != OrbCaughtInVine.OrbSize.CUSTOM)
            {
                sprite = _vineMultiballOrbSizeStats[(int)orbSize].sprite;
            }

            //bramball is a special case, keeps its own sprite
            if(pBallAttack != null && pBallAttack.locNameString == _bramballLocNameString)
            {
                newOrbCaughtInVine.isBramball = true;
                sprite = pBallSpriteRenderer.sprite;
            }

            //gold peg and orbs without an attack fall back to the regular orb size
            if (pBallAttack == null || (pBallAttack.locNameString == GOLD_PEG_LOC_NAME))
            {
                pBallLocalScale = _vineMultiballOrbSizeStats[1].localScale;
                pBallSpriteScale = _vineMultiballOrbSizeStats[1].spriteScale;
                pBallSpritePPU = _vineMultiballOrbSizeStats[1].PPU;
                pBallColliderRadius = _vineMultiballOrbSizeStats[1].colliderRadius;
                sprite = _vineMultiballOrbSizeStats[1].sprite;
                orbSize = OrbCaughtInVine.OrbSize.REGULAR;
            }

            newOrbCaughtInVine.orbScale = pBallLocalScale;
            newOrbCaughtInVine.spriteRendererScale = pBallSpriteScale;
            newOrbCaughtInVine.ppu = pBallSpritePPU;
            newOrbCaughtInVine.colliderRadius = pBallColliderRadius;
            newOrbCaughtInVine.spriteRenderer.sprite = sprite;
            newOrbCaughtInVine.orbSize = orbSize;

            // The sprite child's scale is folded into the marker's root scale. For example, an orb
            // scale of 2 with a sprite scale of 0.5 gives a marker scale of 1.
            newOrbCaughtInVine.gameObject.transform.localScale = new Vector3(pBallLocalScale.x * pBallSpriteScale.x, pBallLocalScale.y * pBallSpriteScale.y, 1);
            return newOrbCaughtInVine;
        }

        /// <summary>
        /// Returns the first preset that matches on four tests. The x and y local scales and the
        /// sprite scales must each differ by at most 0.1 in vector length. The PPU and collider
        /// radius tests are one-sided: values more than 0.1 above the preset's reject it, but
        /// smaller values still pass. An orb that matches no preset is CUSTOM.
        /// </summary>
        private OrbCaughtInVine.OrbSize GetOrbSize(Vector3 localScale, Vector3 spriteScale, float PPU, float orbColliderRadius)
        {
            Vector2 pBallLocalScale2D = new Vector2(localScale.x, localScale.y);
            Vector2 pBallSpriteScale2D = new Vector2(spriteScale.x, spriteScale.y);

            int index = -1;
            foreach (OrbSizeStats orbSizeStat in _vineMultiballOrbSizeStats)
            {
                index++;
                Vector2 orbSizeLocScale = new Vector2(orbSizeStat.localScale.x, orbSizeStat.localScale.y);
                Vector2 orbSizeSpriteScale = new Vector2(orbSizeStat.spriteScale.x, orbSizeStat.spriteScale.y);

                if((pBallLocalScale2D - orbSizeLocScale).magnitude > 0.1f)
                {
                    continue;
                }

                if((pBallSpriteScale2D - orbSizeSpriteScale).magnitude > 0.1f)
                {
                    continue;
                }

                if(PPU - orbSizeStat.PPU > 0.1f)
                {
                    continue;
                }

                if(orbColliderRadius - orbSizeStat.colliderRadius > 0.1f)
                {
                    continue;
                }

                // The cast depends on the list order matching SMALL, REGULAR, LARGE.
                return (OrbCaughtInVine.OrbSize)index;
            }

            return OrbCaughtInVine.OrbSize.CUSTOM;
        }


        /// <summary>
        /// With doDeathEffects false, the vine only unlinks and resets its pegs and is destroyed.
        /// It releases no orbs and leaves Thorned unchanged.
        /// </summary>
        public void DestroyVine(bool doDeathEffects = true)
        {
            _peg1.bramballVine = null;
            _peg2.bramballVine = null;
            // Pegs are reset using the current crit state.
            _peg1.Reset(BattleController.criticalActive);
            _peg2.Reset(BattleController.criticalActive);
        
            if(doDeathEffects)
            {
                // Spawning needs the active orb's PachinkoBall. Without one, Thorned is still
                // reduced and the event still fires, but no multiballs spawn, and the trapped
                // markers are destroyed with the vine.
                GameObject pBall = battleController.activePachinkoBall;
                if(pBall == null)
                {
                    playerStatusEffectController.RemoveStatusEffectIntensity(StatusEffectType.Thorned, 1);
                    OnBramballVineDestroyed?.Invoke(this);
                    Destroy(this.gameObject);
                    return;
                }

                PachinkoBall pBallPachinkoBall = pBall.GetComponent<PachinkoBall>();
                if(pBallPachinkoBall == null)
                {
                    playerStatusEffectController.RemoveStatusEffectIntensity(StatusEffectType.Thorned, 1);
                    OnBramballVineDestroyed?.Invoke(this);
                    Destroy(this.gameObject);
                    return;
                }

                foreach (OrbCaughtInVine ballCaughtInVine in allOrbsCaughtInVine)
                {
                    // Horizontal speed is uniform between -v and v, where v is
                    // randomVineMultiballSpawnXVel, and the vertical speed is zero. For example,
                    // 50 gives a value between -50 and 50.
                    Vector2 randomVel = new Vector2(Random.value * randomVineMultiballSpawnXVel * 2 - randomVineMultiballSpawnXVel, 0);

                    // A CUSTOM orb that is not a bramball is rebuilt from the regular prefab with
                    // its recorded scales and radius. The sprite scale is multiplied by the
                    // regular PPU over the recorded PPU, so 16 over 32 halves it.
                    if(!ballCaughtInVine.isBramball && ballCaughtInVine.orbSize == OrbCaughtInVine.OrbSize.CUSTOM)
                    {
                        GameObject ball = pBallPachinkoBall.SpawnMultiballFromLocation(vineMultiballObjects[(int)OrbCaughtInVine.OrbSize.REGULAR], ballCaughtInVine.gameObject.transform.position, randomVel);
                        SpriteRenderer newBallRenderer = ball.GetComponentInChildren<SpriteRenderer>();

                        ball.transform.localScale = ballCaughtInVine.orbScale;
                        newBallRenderer.transform.localScale = ballCaughtInVine.spriteRendererScale;

                        newBallRenderer.transform.localScale *= _vineMultiballOrbSizeStats[1].PPU / ballCaughtInVine.ppu;
                        ball.GetComponent<CircleCollider2D>().radius = ballCaughtInVine.colliderRadius;
                    }
                    else
                    {
                        // Bramballs respawn as the bramball prefab, whatever their size; all other
                        // orbs respawn from their preset prefab.
                        GameObject prefab = vineMultiballObjects[(int)ballCaughtInVine.orbSize];
                        if(ballCaughtInVine.isBramball)
                        {
                            prefab = bramball;
                        }
                        pBallPachinkoBall.SpawnMultiballFromLocation(prefab, ballCaughtInVine.gameObject.transform.position, randomVel);
                    }
                }

                // Thorned drops by one per destroyed vine, and only on the death-effects path.
                playerStatusEffectController.RemoveStatusEffectIntensity(StatusEffectType.Thorned, 1);
            }
            OnBramballVineDestroyed?.Invoke(this);
            Destroy(this.gameObject);
        }

        public void DoUpdate(PhysicsScene2D physicsScene2D)
        {
            
        }

        public void Disable()
        {
            // Deactivates the vine without destroying it, so its pegs stay linked.
            this.gameObject.SetActive(false);
        }

        public void SetDummy(bool value)
        {
            // Used only in HandlePachinkoCollision's branch for dummy orbs.
            _isDummy = value;
        }
    }
}
