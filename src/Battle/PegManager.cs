/*
 * Tracks every peg and bomb on a battle's pegboard and applies board-wide changes to them:
 * choosing crit and refresh pegs, refreshing popped pegs, and spreading gold, slime, shields,
 * bombs, dull pegs and bramball vines. InitializePegs copies the starting lists and subscribes to
 * static peg, duplicator and vine events, and UnsubscribeFromDelegates must later undo those
 * subscriptions. Special pegs are picked at random by CreateSpecialPeg from active pegs that
 * support the type, and GetPegCount sets how many from relics and cruciball settings. Tracked crit
 * and refresh pegs stay in their lists until they are hit or a shuffle replaces them. Several
 * methods shuffle _allPegs in place, so its order is random and changes between calls.
 */
using PeglinUtils;
using UnityEngine;
using System;
using Peglin.Achievements;
using Peglin;
using Cruciball;
using Battle.Pachinko.Obstacles;
using Battle.Pachinko.BallBehaviours;
using Battle.Enemies;
using Battle.PegBehaviour;
using Relics;
using MoreMountains.Tools;
using System.Collections.Generic;

namespace Battle
{
    public class PegManager
    {
        /// <summary>
        /// Raised by ResetPegs with the number of pegs and bombs counted as refreshed, and only
        /// when that number is above zero.
        /// </summary>
        public delegate void RefreshedPegsEvent(int numPegs);
        public RefreshedPegsEvent OnPegsRefreshed;

        /// <summary>
        /// Becomes true once InitializePegs has built the peg and bomb lists.
        /// </summary>
        public bool PegsLoaded { get; protected set; }

        public List<Peg> allPegs { get { return _allPegs; } }
        public Peg lastHitResetPeg { get { return _lastHitResetPeg; } }

        /// <summary>
        /// Null until InitializePegs runs, so AddPeg, AddPegs and the board-wide methods need that
        /// call first; several methods reorder it in place with Shuffle.
        /// </summary>
        protected List<Peg> _allPegs;
        /// <summary>
        /// Refresh pegs placed by a shuffle or CreateRefreshPegs. A peg leaves this list when hit
        /// or when DuplicateSpecialPeg swaps it out, and shuffles reset only the pegs still listed.
        /// </summary>
        protected List<Peg> _resetPegs = new List<Peg>();
        /// <summary>
        /// Crit pegs placed by a shuffle, kept the same way as _resetPegs.
        /// </summary>
        protected List<Peg> _critPegs = new List<Peg>();
        /// <summary>
        /// Null until InitializePegs runs, like _allPegs.
        /// </summary>
        protected List<Bomb> _bombs;
        /// <summary>
        /// Vines made by CreateBramballVines, removed again through the OnBramballVineDestroyed
        /// handler.
        /// </summary>
        private List<PegBoardBramballVine> _vines = new List<PegBoardBramballVine>();

        private CruciballManager _cruciballManager;
        protected RelicManager _relicManager;
        /// <summary>
        /// The refresh peg (or crit peg, with CRIT_ALSO_REFRESH) hit most recently; ResetPegs skips
        /// it and then clears it.
        /// </summary>
        protected Peg _lastHitResetPeg;
        private BattleController _battleController;
        /// <summary>
        /// Captured once in InitializePegs; when true, ResetPegs counts only pegs and bombs on the
        /// active half of the alternator.
        /// </summary>
        private bool _isLayoutAlternating;

        /// <summary>
        /// Damage-reduction slime built up by QueueDamageReductionSlime and spent by
        /// AddQueuedDamageReductionSlime.
        /// </summary>
        private int _queuedDamageReductionSlime;

        /// <summary>
        /// Vector3 defaults to the origin, which ApplyGoldToPegs reads as "no flying coin effect".
        /// </summary>
        public delegate void ExternalPegboardAddGoldRequest(int num, Vector3 flyingCoinEffectStartPos = default(Vector3));
        //Used for the flying gold coin effects.
        public static ExternalPegboardAddGoldRequest AddGoldToPegsRequest = (int gold, Vector3 flyingCoinEffectStartPos) => { }; 

        /// <summary>
        /// Shortest allowed distance between two vine pegs, in the same units as transform
        /// positions; the check includes both ends.
        /// </summary>
        private const float BramballVineMinLength = 3.2f;
        private const float BramballVineMaxLength = 6.4f;

        public PegManager(RelicManager relicManager, CruciballManager cruciballManager, BattleController battleController)
        {
            _cruciballManager = cruciballManager;
            _relicManager = relicManager;
            _battleController = battleController;
        }

        /// <summary>
        /// The lists are copied, so the caller's list and array are not changed by later adds,
        /// shuffles or removals. The handlers are added to static events, so calling this twice
        /// without UnsubscribeFromDelegates in between runs each handler twice per event.
        /// </summary>
        public void InitializePegs(List<Peg> pegs, Bomb[] bombs)
        {
            _allPegs = new List<Peg>(pegs);
            _bombs = new List<Bomb>(bombs);

            Peg.OnPegActivated += HandlePegActivated;
            DuplicateSpecialPegs.OnDuplicatorbHitSpecialPeg += DuplicateSpecialPeg;
            PegBoardBramballVine.OnBramballVineDestroyed += RemoveDestroyedVinesFromList;
            PegBoardBramballVine.OnVineMutliballCreated += CheckForBramballInVinesAchievement;
            PegsLoaded = true;
            // The alternator is read only here, so one that appears later is not seen by
            // ResetPegs.
            _isLayoutAlternating = _battleController.pegLayoutAlternator != null;
        }

        /// <summary>
        /// Removes the four handlers added in InitializePegs. Without this, the static events keep
        /// calling this manager after the battle ends.
        /// </summary>
        public void UnsubscribeFromDelegates()
        {
            Peg.OnPegActivated -= HandlePegActivated;
            DuplicateSpecialPegs.OnDuplicatorbHitSpecialPeg -= DuplicateSpecialPeg;
            PegBoardBramballVine.OnBramballVineDestroyed -= RemoveDestroyedVinesFromList;
            PegBoardBramballVine.OnVineMutliballCreated -= CheckForBramballInVinesAchievement;
        }

        public void AddPeg(Peg peg)
        {
            _allPegs.Add(peg);
        }

        public void AddPegs(List<Peg> newPegs)
        {
            _allPegs.AddRange(newPegs);
        }

        /// <summary>
        /// Unlike AddBomb, this does not update run stats.
        /// </summary>
        public void AddBombs(List<Bomb> bombs)
        {
            _bombs.AddRange(bombs);
        }

        /// <summary>
        /// Adds one bomb and counts it in the run stats as rigged or normal when a run is being
        /// tracked.
        /// </summary>
        public void AddBomb(Bomb bomb)
        {
            _bombs.Add(bomb);

            if (StaticGameData.CurrentRunStats != null)
            {
                if (bomb.isRigged)
                {
                    StaticGameData.CurrentRunStats.bombsCreatedRigged++;
                }
                else
                {
                    StaticGameData.CurrentRunStats.bombsCreated++;
                }
            }
        }

        /// <summary>
        /// Crit pegs are always reshuffled; refresh pegs only when forced or when
        /// SHUFFLE_REFRESH_PEG is active. Each shuffle makes its own attempt to use
        /// DUPLICATE_SPECIAL_PEGS. A successful use keeps the old special pegs as bonus pegs
        /// instead of resetting them.
        /// </summary>
        public void ShuffleSpecialPegs(bool forceRefresh = false)
        {
            ShufflePegs(_critPegs, Peg.PegType.CRIT, !_relicManager.AttemptUseRelic(RelicEffect.DUPLICATE_SPECIAL_PEGS));

            if (forceRefresh || _relicManager.RelicEffectActive(RelicEffect.SHUFFLE_REFRESH_PEG))
            {
                ShufflePegs(_resetPegs, Peg.PegType.RESET, !_relicManager.AttemptUseRelic(RelicEffect.DUPLICATE_SPECIAL_PEGS));
            }
        }

        public void ShuffleCritPegs()
        {
            ShufflePegs(_critPegs, Peg.PegType.CRIT, !_relicManager.AttemptUseRelic(RelicEffect.DUPLICATE_SPECIAL_PEGS));
        }

        /// <summary>
        /// Adds refresh pegs without clearing _resetPegs; CreateSpecialPegs subtracts the active
        /// ones already listed, so this only tops the list up to GetPegCount.
        /// </summary>
        public void CreateRefreshPegs()
        {
            CreateSpecialPegs(_resetPegs, Peg.PegType.RESET);
        }

        /// <summary>
        /// Runs from the duplicator event. Only a peg that is both of a special type and still
        /// tracked in the matching list can be duplicated; anything else logs a warning and
        /// returns.
        /// </summary>
        private void DuplicateSpecialPeg(Peg peg, int numberOfDuplicatesToAdd)
        {
            List<Peg> listFromExistingPeg = null;
            if (peg.pegType == Peg.PegType.CRIT && _critPegs.Contains(peg))
            {
                listFromExistingPeg = _critPegs;
            }
            else if (peg.pegType == Peg.PegType.RESET && _resetPegs.Contains(peg))
            {
                listFromExistingPeg = _resetPegs;
            }
            else
            {
                Debug.LogWarning("Tried to duplicate a non special peg.");
                return;
            }

            // The tracked slot passes to a freshly converted peg. If no peg can be converted, the
            // hit peg stays tracked and nothing else changes.
            Peg newPeg = CreateSpecialPeg(peg.pegType);
            if (newPeg == null)
            {
                return;
            }

            // The original keeps its special type as a bonus peg. Once it is out of the list,
            // shuffles no longer reset it.
            peg.justDuplicated = true;
            peg.SetIsBonusSpecialPeg(true);

            //Remove and add to the list.
            listFromExistingPeg.Remove(peg);
            listFromExistingPeg.Add(newPeg);

            // One duplicate was spent on the tracked replacement; the rest become untracked bonus
            // pegs. Example: 3 duplicates gives 1 tracked replacement plus 2 bonus pegs.
            numberOfDuplicatesToAdd--;

            CreateBonusSpecialPegs(peg.pegType, numberOfDuplicatesToAdd);
        }

        /// <summary>
        /// Converts up to number random eligible pegs to pegType as bonus pegs that are not added
        /// to any list. A number of zero or less creates none, and pegs run out quietly.
        /// </summary>
        public void CreateBonusSpecialPegs(Peg.PegType pegType, int number)
        {
            for (int i = 0; i < number; i++)
            {
                Peg newPeg = CreateSpecialPeg(pegType);
                if (newPeg != null)
                {
                    newPeg.SetIsBonusSpecialPeg(true);
                }
            }
        }

        /// <summary>
        /// Replaces the contents of pegsToShuffle with a full new set of pegs of this type. The new
        /// pegs are placed before the old ones are reset, so a peg chosen again is still reset or
        /// marked bonus by the loop below. resetPrevious false keeps old pegs as bonus special
        /// pegs.
        /// </summary>
        protected void ShufflePegs(List<Peg> pegsToShuffle, Peg.PegType type, bool resetPrevious = true)
        {
            List<Peg> oldPegs = new List<Peg>();
            oldPegs.AddRange(pegsToShuffle.ToArray());
            pegsToShuffle.Clear();

            //Create all new pegs.
            //This way, the old pegs can be reset in the same class BEFORE, as they are placed down.
            CreateSpecialPegs(pegsToShuffle, type);

            //Reset all previous crit holders.
            foreach (Peg peg in oldPegs)
            {
                if (peg.pegType != Peg.PegType.DESTROYED)
                {
                    if (resetPrevious)
                    {
                        peg.Reset(BattleController.criticalActive);
                    }
                    else
                    {
                        peg.SetIsBonusSpecialPeg(true);
                    }
                }
                else
                {
                    //Remove destroyed Pegs replaced as special (But do not count them as their new type)
                    if (pegsToShuffle.Contains(peg))
                    {
                        pegsToShuffle.Remove(peg);
                    }
                }
            }

            //Do we need to create more special Pegs?
            int currentPegCount = GetPegCount(type) - pegsToShuffle.Count;

            if (currentPegCount > 0)
            {
                if (type == Peg.PegType.RESET)
                {
                    // CreateSpecialPegs subtracts each active listed RESET peg again, so the
                    // listed count is added back first. Example: target 2 with 1 listed gives
                    // shortfall 1, raised to 2 here, and CreateSpecialPegs subtracts 1 and creates
                    // 1.
                    currentPegCount += pegsToShuffle.Count;
                }
                
                CreateSpecialPegs(pegsToShuffle, type, currentPegCount);
            }
        }

        /// <summary>
        /// Places up to numCoins coins, one per attempt. A flying coin effect is used only when a
        /// start position other than the origin is given.
        /// </summary>
        public void ApplyGoldToPegs(int numCoins, bool doParticleEffect = true, Vector3 flyingCoinEffectStartPos = default(Vector3))
        {
            bool doFlyingCoinEffect = flyingCoinEffectStartPos != default(Vector3);

            // Shuffles the shared list in place, which spreads the coins at random and also
            // changes the order other methods see.
            _allPegs.Shuffle();
            int coinsAttempted = 0;
            foreach (Peg peg in _allPegs)
            {
                // First pass: only active pegs with no coins yet, so coins spread out before any
                // peg gets a second.
                if (coinsAttempted >= numCoins) { break; }
                LongPeg longPeg = peg as LongPeg;
                RegularPeg regularPeg = peg as RegularPeg;
                if (peg != null)
                {
                    // Coin-blocking regular pegs never take coins in either pass.
                    if (regularPeg != null && regularPeg.coinBlocker)
                    {
                        continue;
                    }
                    else if (!peg.IsDisabled() && peg.NumCoins() <= 0)
                    {
                        if (longPeg != null && longPeg.hit)
                        {
                            //Long pegs are special, and should not have gold added to them after they are hit.
                            continue;
                        }
                        else
                        {
                            if (!doFlyingCoinEffect)
                            {
                                peg.AddCoin(doParticleEffect);
                            }
                            else
                            {
                                // The effect is started toward the peg instead of calling AddCoin,
                                // and the attempt is counted when the effect starts.
                                FlyingCoinEffect component = _battleController.CreateFlyingCoinEffect().GetComponent<FlyingCoinEffect>();

                                component.DoEffect(flyingCoinEffectStartPos, peg);
                            }

                            coinsAttempted++;
                        }

                    }
                }
            }

            //Keep trying in case we couldn't add a coin up top
            if (coinsAttempted < numCoins)
            {
                foreach (Peg peg in _allPegs)
                {
                    if (coinsAttempted >= numCoins) { return; }

                    LongPeg longPeg = peg as LongPeg;
                    RegularPeg regularPeg = peg as RegularPeg;
                    if (peg != null)
                    {
                        if (regularPeg != null && regularPeg.coinBlocker)
                        {
                            continue;
                        }
                        else if (!peg.IsDisabled() && peg.NumCoins() < 9)
                        {
                            if (longPeg != null && longPeg.hit)
                            {
                                //Long pegs are special, and should not have gold added to them after they are hit.
                                continue;
                            }
                            else
                            {
                                if (!doFlyingCoinEffect)
                                {
                                    peg.AddCoin(doParticleEffect);
                                }
                                else
                                {
                                    FlyingCoinEffect component = _battleController.CreateFlyingCoinEffect().GetComponent<FlyingCoinEffect>();

                                    component.DoEffect(flyingCoinEffectStartPos, peg);
                                }

                                coinsAttempted++;
                            }

                        }
                    }
                }
            }
        }

        //Returns all pegs hit.
        public List<Peg> ApplySlimeToRandomPegs(Peg.SlimeType slimeType, int numToSlime)
        {
            List<Peg> slimedPegs = new List<Peg>();
            // A copy is shuffled, so _allPegs keeps its order here.
            List<Peg> allPegs = new List<Peg>(_allPegs);
            allPegs.MMShuffle();
            foreach (Peg peg in allPegs)
            {
                if (!peg.IsDisabled() && peg.SupportsPegType(Peg.PegType.SLIME_ONLY, slimeType))
                {
                    // The count drops before the check, so exactly numToSlime pegs are slimed.
                    // Example: 2 slimes the first two matching pegs, and the third returns; 0 or
                    // less slimes none.
                    if ((numToSlime -= 1) < 0)
                    {
                        return slimedPegs;
                    }

                    peg.ApplySlimeToPeg(slimeType);
                    slimedPegs.Add(peg);
                }
            }

            return slimedPegs;
        }

        /// <summary>
        /// For each vine asked for, tries up to 100 random peg pairs and keeps the first pair that
        /// fits. It returns how many vines were made, which can be fewer than asked.
        /// </summary>
        public int CreateBramballVines(int numVinesToCreate)
        {
            int numVinesActuallyCreated = 0;

            for (int i = 0; i < numVinesToCreate; i++)
            {
                for (int j = 0; j < 100; j++)
                {
                    // Rebuilt on every try so that removing the first pick never affects later
                    // tries.
                    List<Peg> allPegs = new List<Peg>(_allPegs.ToArray());

                    //Break out of loop if we dont have enough pegs.
                    if (allPegs.Count < 2) { break; }

                    int firstPinKeyCode = UnityEngine.Random.Range(0, allPegs.Count - 1);
                    Peg peg1 = allPegs[firstPinKeyCode];
                    // The first peg is removed from the copy before the second pick, so the two
                    // pegs are always different objects.
                    allPegs.RemoveAt(firstPinKeyCode);

                    int secondPinKeyCode = UnityEngine.Random.Range(0, allPegs.Count - 1);
                    Peg peg2 = allPegs[secondPinKeyCode];

                    // Both pegs must be active, accept VINE and not already be a vine, crit or
                    // refresh peg.
                    if (!peg1.IsDisabled() && peg1.SupportsPegType(Peg.PegType.VINE, Peg.SlimeType.None) && peg1.pegType != Peg.PegType.VINE && peg1.pegType != Peg.PegType.CRIT && peg1.pegType != Peg.PegType.RESET
                        && !peg2.IsDisabled() && peg2.SupportsPegType(Peg.PegType.VINE, Peg.SlimeType.None) && peg2.pegType != Peg.PegType.VINE && peg2.pegType != Peg.PegType.CRIT && peg2.pegType != Peg.PegType.RESET)
                    {
                        //Long pegs should have their location determined by where their center image is.
                        Vector3 pos1 = peg1.transform.position;
                        if (peg1 is LongPeg)
                        {
                            pos1 = peg1.GetCenterOfPeg();
                        }

                        Vector3 pos2 = peg2.transform.position;
                        if (peg2 is LongPeg)
                        {
                            pos2 = peg2.GetCenterOfPeg();
                        }

                        float pegDist = (pos1 - pos2).magnitude;

                        // Pairs closer than 3.2 or farther than 6.4 are rejected and another pair
                        // is tried.
                        if (pegDist < BramballVineMinLength || pegDist > BramballVineMaxLength)
                        {
                            continue;
                        }

                        PegBoardBramballVine vine = _battleController.CreateBramballVine().GetComponent<PegBoardBramballVine>();
                        vine.Initialize(peg1, peg2);
                        // Both pegs point at the same vine, so hitting either one can reach it.
                        peg1.bramballVine = vine;
                        peg2.bramballVine = vine;

                        peg1.ConvertPegToType(Peg.PegType.VINE);
                        peg2.ConvertPegToType(Peg.PegType.VINE);

                        _vines.Add(vine);
                        numVinesActuallyCreated++;

                        break;
                    }
                }
            }

            return numVinesActuallyCreated;
        }

        /// <summary>
        /// Destroys up to amount random vines that hold no caught orbs and returns how many were
        /// destroyed. It stops early when every remaining vine holds an orb or none are left.
        /// </summary>
        public int RemoveRandomBramballVines(int amount)
        {
            int vinesActuallyRemoved = 0;

            for (int attempt = 0; attempt < amount; attempt++)
            {
                _vines.Shuffle();
                PegBoardBramballVine targetVine = null;
                foreach (PegBoardBramballVine vine in _vines)
                {
                    if (vine.allOrbsCaughtInVine.Count <= 0)
                    {
                        targetVine = vine;
                        break;
                    }
                }

                if (targetVine == null)
                {
                    break;
                }

                // Runs after the foreach has ended, so any removal from _vines this triggers does
                // not happen during enumeration.
                targetVine.DestroyVine(false);
                vinesActuallyRemoved++;
            }

            return vinesActuallyRemoved;
        }

        /// <summary>
        /// Handler for OnVineMutliballCreated. It counts caught bramball orbs across all vines
        /// together, and three in total unlocks the achievement.
        /// </summary>
        private void CheckForBramballInVinesAchievement()
        {
            Achievement achievement = AchievementData.Achievements[AchievementData.AchievementId.THREE_BRAMBALLS_STUCK_IN_VINES];

            if (achievement.Unlocked)
            {
                return;
            }

            int numBramballsFound = 0;
            foreach (PegBoardBramballVine vine in _vines)
            {
                foreach (OrbCaughtInVine caughtOrb in vine.allOrbsCaughtInVine)
                {
                    if (caughtOrb.isBramball)
                    {
                        numBramballsFound++;
                    }

                    if (numBramballsFound >= 3)
                    {
                        AchievementManager.Instance.UnlockAchievement(achievement, true);
                        break;
                    }
                }
            }
        }

        private void RemoveDestroyedVinesFromList(PegBoardBramballVine destroyedVine)
        {
            _vines.Remove(destroyedVine);
        }

        /// <summary>
        /// Adds to the queue; the queue is spent by AddQueuedDamageReductionSlime and cleared only
        /// by ResetQueuedDamageReductionSlime.
        /// </summary>
        public void QueueDamageReductionSlime(int numSlime)
        {
            _queuedDamageReductionSlime += numSlime;
        }

        public void ResetQueuedDamageReductionSlime()
        {
            _queuedDamageReductionSlime = 0;
        }

        /// <summary>
        /// Slimes as many pegs as are queued, and may give each slimed peg 5 buff if
        /// SLIME_BUFFS_PEGS is used. The queued count is left unchanged here.
        /// </summary>
        public void AddQueuedDamageReductionSlime()
        {
            List<Peg> pegsHit = ApplySlimeToRandomPegs(Peg.SlimeType.DamageReductionSlime, _queuedDamageReductionSlime);

            foreach (Peg peg in pegsHit)
            {
                // A separate relic-use attempt is made for each peg, so each peg's buff depends on
                // its own attempt.
                if (_relicManager.AttemptUseRelic(RelicEffect.SLIME_BUFFS_PEGS))
                {
                    peg.AddBuff(5);
                }
            }
        }

        /// <summary>
        /// Goes through bombs in list order, with no shuffle, and rigs active unrigged ones until
        /// numToConvert are done. It returns how many were rigged; zero or less rigs none.
        /// </summary>
        public int ConvertRegularBombsToRigged(int numToConvert)
        {
            int numConverted = 0;
            for (int i = 0; i < _bombs.Count; i++)
            {
                if (numConverted >= numToConvert)
                {
                    return numConverted;
                }

                if (!_bombs[i].isRigged && !_bombs[i].IsDisabled())
                {
                    _bombs[i].ConvertToRigged();
                    numConverted++;
                }
            }

            return numConverted;
        }

        /// <summary>
        /// Shuffles _allPegs in place, then shields the first numToConvert pegs that support
        /// shielding and returns them; the result may be shorter if too few qualify.
        /// </summary>
        public List<Peg> ApplyShieldToRegularPegs(int numToConvert)
        {
            _allPegs.Shuffle();
            List<Peg> pegsProtected = new List<Peg>();

            int pegsConverted = 0;
            foreach (Peg peg in _allPegs)
            {
                if (pegsConverted >= numToConvert)
                {
                    break;
                }

                if (peg != null && peg.SupportsShielding())
                {
                    peg.ApplyShielding(true, startupShield: false);
                    pegsProtected.Add(peg);
                    pegsConverted++;
                }
            }

            return pegsProtected;
        }

        /// <summary>
        /// Adds count new special pegs to specialPegs, or the GetPegCount target when count is
        /// negative. Pegs that cannot be converted are skipped, so the list can come up short.
        /// </summary>
        protected void CreateSpecialPegs(List<Peg> specialPegs, Peg.PegType type, int count = -1)
        {
            if (count < 0)
            {
                count = GetPegCount(type);
            }

            //If we reset a peg and it was not destroyed, don't count it against the total supply of special pegs.
            if (type == Peg.PegType.RESET)
            {
                foreach (Peg peg in specialPegs)
                {
                    if (!peg.IsDisabled())
                    {
                        count--;
                    }
                }
            }
                
            for (int i = 0; i < count; i++)
            {
                Peg newPeg = CreateSpecialPeg(type);
                if (newPeg != null)
                {
                    specialPegs.Add(newPeg);
                }
            }
        }

        /// <summary>
        /// Target number of special pegs for a type. CRIT and RESET start at 2, or 1 under the
        /// cruciball reductions; relics then add or subtract. Example: crit with ADDITIONAL_CRIT1
        /// and REDUCE_CRIT is 2 + 1 - 1 = 2. Other types get 1.
        /// </summary>
        public int GetPegCount(Peg.PegType type)
        {
            switch (type)
            {
                case Peg.PegType.CRIT:
                    int critCount = _cruciballManager != null && _cruciballManager.FewerCritPegs() ? 1 : 2;

                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_CRIT1)) { critCount += 1; }
                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_CRIT2)) { critCount += 2; }
                    if (_relicManager.RelicEffectActive(RelicEffect.CRIT_PIT)) { critCount += 2; }
                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_CRIT3)) { critCount += 3; }

                    if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_CRIT)) { critCount -= 1; }

                    return critCount;
                case Peg.PegType.RESET:
                    int refreshCount = _cruciballManager != null && _cruciballManager.FewerRefreshPegs() ? 1 : 2;

                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_REFRESH1)) { refreshCount += 1; }
                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_REFRESH2)) { refreshCount += 2; }
                    if (_relicManager.RelicEffectActive(RelicEffect.ADDITIONAL_REFRESH3)) { refreshCount += 3; }

                    if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_REFRESH)) { refreshCount -= 1; }
                    if (_relicManager.RelicEffectActive(RelicEffect.ALL_ORBS_MORBID)) { refreshCount -= 1; }

                    // ONLY_REFRESH_X_PEGS adds 10 refresh pegs, so the base case gives 12.
                    if (_relicManager.RelicEffectActive(RelicEffect.ONLY_REFRESH_X_PEGS)) { refreshCount += 10; }

                    return refreshCount;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Converts one random eligible peg to type and returns it, or returns null when none
        /// qualifies. The int overload of Random.Range excludes its upper bound, so every index can
        /// be picked.
        /// </summary>
        protected Peg CreateSpecialPeg(Peg.PegType type)
        {
            List<Peg> standardPegsOnBoard = GetAllActiveAndValidConversionPegsForType(type);

            if (standardPegsOnBoard.Count == 0)
            {
                return null;
            }

            Peg newPeg = standardPegsOnBoard[UnityEngine.Random.Range(0, standardPegsOnBoard.Count)];
            standardPegsOnBoard.Remove(newPeg);
            newPeg.ConvertPegToType(type);

            return newPeg;
        }

        /// <summary>
        /// Active pegs that accept the type with no slime and are not vines. This keeps vine pegs
        /// from being turned into special pegs or bombs.
        /// </summary>
        private List<Peg> GetAllActiveAndValidConversionPegsForType(Peg.PegType pegType)
        {
            //Collect all pegs that we could convert to the special peg.
            List<Peg> validPegs = new List<Peg>();
            foreach (Peg peg in _allPegs)
            {
                if (!peg.IsDisabled() && peg.SupportsPegType(pegType, Peg.SlimeType.None) && peg.pegType != Peg.PegType.VINE)
                {
                    validPegs.Add(peg);
                }
            }

            return validPegs;
        }

        /// <summary>
        /// Refreshes popped pegs, and bombs when BOMBS_RESPAWN is used. Then it raises damage,
        /// event, stat and gold effects based on how many were counted. crit is passed through to
        /// each reset.
        /// </summary>
        public void ResetPegs(bool crit)
        {
            int pegsRevived = 0;
            int pegsToRevive = int.MaxValue;

            // Caps the refresh at 8% of pegs (plus bombs under BOMBS_RESPAWN), rounded, with a
            // floor of 5. Example: 150 gives 12, and 40 gives 3.2, rounded to 3 and raised to 5.
            // The shuffles make the capped subset random.
            if (_relicManager.RelicEffectActive(RelicEffect.ONLY_REFRESH_X_PEGS))
            {
                int totalPegsAndBombs = _allPegs.Count;
                if (_relicManager.RelicEffectActive(RelicEffect.BOMBS_RESPAWN)) { totalPegsAndBombs += _bombs.Count; }
                pegsToRevive = Mathf.Max(5, Mathf.RoundToInt(totalPegsAndBombs * .08f));

                _allPegs.Shuffle();
                _bombs.Shuffle();
            }

            if (_relicManager.AttemptUseRelic(RelicEffect.BOMBS_RESPAWN))
            {
                foreach (Bomb bomb in _bombs)
                {
                    if (bomb.CanResetBomb())
                    {
                        // AttemptUseRelic is only called once the cap is reached, because && stops
                        // early; the loop ends when the use succeeds.
                        if (pegsRevived >= pegsToRevive && _relicManager.AttemptUseRelic(RelicEffect.ONLY_REFRESH_X_PEGS))
                        {
                            break;
                        }

                        bomb.Reset(false);
                        
                        // With an alternating layout, only bombs on the currently active board
                        // count toward the cap and the refreshed total, though all resettable
                        // bombs are reset.
                        if (!_isLayoutAlternating ||
                            (_battleController.pegLayoutAlternator.pegboardAActive && _battleController.pegLayoutAlternator.pegboardAPegs.Contains(bomb) ||
                            !_battleController.pegLayoutAlternator.pegboardAActive && _battleController.pegLayoutAlternator.pegboardBPegs.Contains(bomb)))
                        {
                            pegsRevived++;
                        }
                    }
                }
            }

            foreach (Peg peg in _allPegs)
            {
                if (pegsRevived >= pegsToRevive && _relicManager.AttemptUseRelic(RelicEffect.ONLY_REFRESH_X_PEGS))
                {
                    break;
                }

                // The refresh peg that triggered this refresh is left as it is for this pass.
                if (peg == _lastHitResetPeg)
                {
                    continue;
                }

                // The reset runs even for pegs on the inactive board; only the counting and any
                // buff depend on the active board.
                if (ResetPeg(peg, crit)
                    && (!_isLayoutAlternating ||
                    (_battleController.pegLayoutAlternator.pegboardAActive && _battleController.pegLayoutAlternator.pegboardAPegs.Contains(peg) ||
                    !_battleController.pegLayoutAlternator.pegboardAActive && _battleController.pegLayoutAlternator.pegboardBPegs.Contains(peg))))
                {
                    pegsRevived++;

                    if (_relicManager.AttemptUseRelic(RelicEffect.REFRESH_UPGRADES_PEGS))
                    {
                        peg.AddBuff(1);
                    }
                }
            }

            // Cleared every time, so the skip applies to a single refresh.
            _lastHitResetPeg = null;
            if (pegsRevived > 0)
            {
                if (_relicManager.AttemptUseRelic(RelicEffect.REFRESH_DAMAGES_PEG_COUNT))
                {
                    Enemy.OnAllEnemiesDamaged?.Invoke(pegsRevived);
                }

                OnPegsRefreshed?.Invoke(pegsRevived);

                if (StaticGameData.CurrentRunStats != null && StaticGameData.CurrentRunStats.isRunActive)
                {
                    StaticGameData.CurrentRunStats.pegsRefreshed += pegsRevived;
                }
            }

            // Attempted after every refresh, even when nothing was counted; it places 2 coins and
            // shuffles _allPegs again.
            if (_relicManager.AttemptUseRelic(RelicEffect.CREATE_GOLD_ON_REFRESH))
            {
                ApplyGoldToPegs(2);
            }
        }

        public void BombsThrown()
        {
            foreach (Bomb bomb in _bombs)
            {
                bomb.BombsThrown();
            }
        }

        /// <summary>
        /// Resets the hit count and returns true when the peg should count as refreshed. A popped
        /// peg counts if it is reset, but not if it turns into a bomb. A delayed-death peg counts
        /// only if it was about to vanish.
        /// </summary>
        protected bool ResetPeg(Peg peg, bool crit)
        {
            bool pegWasResetAndAdded = false;

            peg.ResetHitCount();

            //Peg was likely hit, so reset it.
            if (peg.IsPopped() && peg.pegType != Peg.PegType.DESTROYED)
            {
                // With PEG_TO_BOMB, each popped peg that can become a bomb rolls against
                // PEG_TO_BOMB_CHANCE, and the relic use is recorded only on a successful roll.
                if (_relicManager.RelicEffectActive(RelicEffect.PEG_TO_BOMB) && peg.SupportsPegType(Peg.PegType.BOMB, Peg.SlimeType.None))
                {
                    float convertChance = UnityEngine.Random.value;
                    if (convertChance < _relicManager.PEG_TO_BOMB_CHANCE)
                    {
                        _relicManager.AttemptUseRelic(RelicEffect.PEG_TO_BOMB);
                        peg.ConvertPegToType(Peg.PegType.BOMB);
                    }
                    else
                    {
                        peg.Reset(crit);
                        pegWasResetAndAdded = true;
                    }
                }
                else
                {
                    // Pegs that were turned off after being popped are turned back on before
                    // Reset. The bomb-chance branch above does not do this.
                    if (!peg.gameObject.activeInHierarchy)
                    {
                        peg.gameObject.SetActive(true);
                    }

                    peg.Reset(crit);
                    pegWasResetAndAdded = true;
                }
            }
            else if (peg.IsDelayedDeath() && peg.pegType != Peg.PegType.CRIT && peg.pegType != Peg.PegType.RESET)
            {
                // Read before Reset, which may change the state this check depends on.
                bool pegWillVanish = !Peg.PegTypeIndestructible(peg.pegType) && peg.IsWaitingForDeath();

                peg.Reset(crit);

                return pegWillVanish;
            }

            return pegWasResetAndAdded;
        }

        /// <summary>
        /// Turns up to numToConvert random eligible pegs into bombs and, if rigged, rigs the Bomb
        /// found in each peg's children. Fewer are converted when fewer pegs qualify.
        /// </summary>
        public void ConvertPegsToBombs(int numToConvert, bool rigged = false)
        {
            List<Peg> pegsToConvert = GetAllActiveAndValidConversionPegsForType(Peg.PegType.BOMB);
            int numToActuallyConvert = Mathf.Min(numToConvert, pegsToConvert.Count);

            pegsToConvert.Shuffle();
            List<Peg> pegs = new List<Peg>();
            foreach (Peg peg in pegsToConvert)
            {
                if (numToActuallyConvert <= 0)
                {
                    return;
                }

                peg.ConvertPegToType(Peg.PegType.BOMB);

                if (rigged)
                {
                    peg.GetComponentInChildren<Bomb>().ConvertToRigged();
                }

                pegs.Add(peg);
                numToActuallyConvert--;
            }
        }

        /// <summary>
        /// Counts active pegs currently of pegType, whether tracked or bonus.
        /// </summary>
        public int CountSpecialPegsOnBoard(Peg.PegType pegType)
        {
            int numSpecialPeg = 0;
            foreach (Peg peg in _allPegs)
            {
                if (peg.pegType == pegType && !peg.IsDisabled())
                {
                    numSpecialPeg++;
                }
            }

            return numSpecialPeg;
        }

        /// <summary>
        /// Counts active pegs whose shield overlay is active, and sums their buffs by sign.
        /// Example: buffs 2, 0 and -3 give (3, 2, -3), so the damage sum is zero or negative.
        /// </summary>
        public (int count, int goldBuffs, int damageBuffs) CountShieldPegsOnBoard()
        {
            int numSpecialPeg = 0;
            int numGoldBuffPegs = 0;
            int numDamageBuffPegs = 0;
            foreach (Peg peg in _allPegs)
            {
                if (!peg.IsDisabled() && peg.shielded)
                {
                    PegShieldOverlay pegOverlay = peg.GetComponentInChildren<PegShieldOverlay>();
                    if (pegOverlay != null && pegOverlay.CheckShieldActive())
                    {
                        numSpecialPeg++;
                        if (peg.buffAmount >= 0)
                        {
                            numGoldBuffPegs += peg.buffAmount;
                        }
                        if (peg.buffAmount < 0)
                        {
                            numDamageBuffPegs += peg.buffAmount;
                        }
                    }
                }
            }

            return (numSpecialPeg, numGoldBuffPegs, numDamageBuffPegs);
        }
        
        /// <summary>
        /// Called on every peg, disabled ones included.
        /// </summary>
        public void BreakAllShieldPegs()
        {
            foreach (Peg peg in _allPegs)
            {
                peg.BreakShieldPegImmediately();
            }
        }

        public void RemoveSlimeTypeFromAllPegs(Peg.SlimeType slimeTypeToRemove)
        {
            foreach (Peg peg in _allPegs)
            {
                if (peg.slimeType == slimeTypeToRemove)
                {
                    peg.RemoveSlime(forceRemoval: true);
                }
            }
        }

        /// <summary>
        /// Turns amount pegs dull in one cluster: a random seed peg first, then the eligible pegs
        /// nearest to it. With canDullPoppedPegs false, disabled pegs are skipped. It returns the
        /// converted pegs, which is an empty list if amount is zero or less or no peg qualifies.
        /// </summary>
        public List<Peg> GetPegsToTurnIntoDullPegs(int amount, bool canDullPoppedPegs = true, List<RegularPeg> pegList = null)
        {
            List<Peg> convertedPegs = new List<Peg>();

            if (amount <= 0) return convertedPegs;

            int amountLeftToConvert = amount;

            List<Peg> allPegs;
            if (pegList == null)
            {
                // A shuffled copy is used, so the source list keeps its order.
                allPegs = new List<Peg>(_allPegs.ToArray());
            }
            else
            {
                allPegs = new List<Peg>(pegList.ToArray());
            }
            allPegs.Shuffle();
            Peg firstConvertedPeg = null;
            foreach (Peg peg in allPegs)
            {
                if (!canDullPoppedPegs && peg.IsDisabled()) { continue; }

                if (peg.SupportsPegType(Peg.PegType.DULL, Peg.SlimeType.None))
                {
                    peg.ConvertPegToType(Peg.PegType.DULL);
                    firstConvertedPeg = peg;
                    amountLeftToConvert--;
                    convertedPegs.Add(peg);
                    break;
                }
            }

            if (firstConvertedPeg == null || amountLeftToConvert == 0)
            {
                return convertedPegs;
            }

            // Sorts by squared distance from the seed. Squared length gives the same order as true
            // distance without a square root.
            allPegs.Sort(delegate (Peg x, Peg y)
            {
                return (int)Mathf.Sign(((x).transform.position - firstConvertedPeg.transform.position).sqrMagnitude
                    - ((y).transform.position - firstConvertedPeg.transform.position).sqrMagnitude);
            });

            foreach (Peg peg in allPegs)
            {
                if (!canDullPoppedPegs && peg.IsDisabled()) { continue; }

                // The seed sorts first at distance zero and is skipped here because it is already
                // in convertedPegs. Example: amount 4 gives the seed plus the three nearest
                // eligible pegs.
                if (peg.SupportsPegType(Peg.PegType.DULL, Peg.SlimeType.None) && !convertedPegs.Contains(peg))
                {
                    peg.ConvertPegToType(Peg.PegType.DULL);
                    amountLeftToConvert--;
                    convertedPegs.Add(peg);
                }

                if (amountLeftToConvert == 0)
                {
                    break;
                }
            }

            return convertedPegs;
        }

        /// <summary>
        /// Converts every active peg to type. The special lists and GetPegCount are not touched.
        /// </summary>
        public void ConvertAllPegsToSpecialPeg(Peg.PegType type)
        {
            foreach (Peg peg in _allPegs)
            {
                if (!peg.IsDisabled())
                    peg.ConvertPegToType(type);
            }
        }

        public void ApplySlimeToAllPegs(Peg.SlimeType type)
        {
            foreach (Peg peg in _allPegs)
            {
                if (!peg.IsDisabled())
                    peg.ApplySlimeToPeg(type);
            }
        }

        /// <summary>
        /// Handler for Peg.OnPegActivated. It updates run stats and, for crit and refresh pegs,
        /// records the peg for ResetPegs to skip and drops it from its tracked list so later
        /// shuffles no longer reset it.
        /// </summary>
        protected void HandlePegActivated(Peg.PegType type, Peg peg)
        {
            if (StaticGameData.CurrentRunStats != null)
            {
                StaticGameData.CurrentRunStats.pegsHit++;
            }

            switch (type)
            {
                case Peg.PegType.CRIT:
                    if (StaticGameData.CurrentRunStats != null)
                    {
                        StaticGameData.CurrentRunStats.pegsHitCrit++;
                    }

                    // With CRIT_ALSO_REFRESH, a crit hit is marked the same way a refresh hit is,
                    // so the next ResetPegs skips it too.
                    if (_relicManager.RelicEffectActive(RelicEffect.CRIT_ALSO_REFRESH))
                    {
                        _lastHitResetPeg = peg;
                    }

                    if (_critPegs.Contains(peg))
                    {
                        _critPegs.Remove(peg);
                    }
                    break;
                case Peg.PegType.RESET:
                    if (StaticGameData.CurrentRunStats != null)
                    {
                        StaticGameData.CurrentRunStats.pegsHitRefresh++;
                    }

                    _lastHitResetPeg = peg;

                    if (_resetPegs.Contains(peg))
                    {
                        _resetPegs.Remove(peg);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
