/*
 * Fills a bestiary detail page from an enemy's data and, when given the enemy's earlier history
 * record, animates what changed since that record. Initialize writes every text, sprite and trophy
 * state at once, marks the enemy as seen in the bestiary and saves it. It then either shows the
 * final state directly or tweens the research counter and slider from the old value to the new
 * one. Stamp animators go into two queues that Update drains: stamps earned before jump to their
 * last frame, and newly earned ones play one after another with a pause between them. At the end
 * the record passed in is overwritten with current values.
 */
using System.Collections.Generic;
using System.Globalization;
using Coffee.UIEffects;
using DG.Tweening;
using PeglinUI.Encirclepedia;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace PeglinUI.Encirclepedia
{
    public class BestiaryEnemyDetail : MonoBehaviour
    {
        [Header("Scene References")]
        public Image enemyImage;
        public Image enemyLootImage;
        public Animator lootAnimator;
        public Animator killAnimator;
        public Animator cardAnimator;
        public TextMeshProUGUI enemyName;
        public TextMeshProUGUI lore;
        public TextMeshProUGUI desc;
        public TextMeshProUGUI dev;

        public TextMeshProUGUI melee;
        public TextMeshProUGUI ranged;
        public TextMeshProUGUI hp;
        public TextMeshProUGUI cruciballHp;
        public TextMeshProUGUI researchPointsCurrent;
        public TextMeshProUGUI researchPointsTotal;
        public TextMeshProUGUI killXp;
        public TextMeshProUGUI lootXp;

        public Slider researchSlider;
        public Animator devNotesAnimator;
        public Animator descriptionAnimator;
        public Image areaBackground;
        public GameObject cardBackground;
        public GameObject cardForeground;
        public sineWobble enemyWobble;
        public UIShiny enemyShine;

        public Image killTrophyMissing;
        public Image lootTrophyMissing;
        public Image cardTrophyMissing;
        
        [Header("External References")]
        public Sprite forestImage;
        public Sprite castleImage;
        public Sprite minesImage;

        /// <summary>
        /// Stamps earned since the previous record; Update starts them one at a time, spaced by
        /// delayBetweenAnimators.
        /// </summary>
        private Queue<Animator> _animatorQueue = new();
        /// <summary>
        /// Stamps that were already earned; Update jumps each one to its final frame on the next
        /// frame, so they appear without replaying.
        /// </summary>
        private Queue<Animator> _setAnimatorsToEnd = new();
        private bool _shouldDoDevNotesAnimation;
        private bool _shouldDoDescriptionAnimation;
        /// <summary>
        /// Seconds that both research tweens wait before they start.
        /// </summary>
        private const float TWEEN_DELAY = 0.15f;

        public void Initialize (Battle.Enemies.EnemyData data, Battle.Enemies.EnemyData.EnemySaveData previous)
        {
            //image init
            enemyImage.sprite = data.encirclepediaSprite;
            enemyLootImage.sprite = data.lootDropSprite;
            
            //text init
            enemyName.text = data.NameLocalized;
            lore.text = data.LoreLocalized;
            desc.text = data.DescriptionLocalized;
            dev.text = data.DevNotesLocalized;
            
            melee.text = data.MeleeAttackDamage.ToString(CultureInfo.InvariantCulture);
            ranged.text = data.RangedAttackDamage.ToString(CultureInfo.InvariantCulture);
            // The dragon boss's ranged damage is shown as the per-hit value times five, so 4
            // becomes "4x5".
            if (data.LocKey == "dragon_boss")
            {
                ranged.text = $"{data.RangedAttackDamage}x5";
            }

            // This check comes after the dragon case, so the mimic's hidden values replace any
            // number set above.
            if (data.LocKey == "mimic_miniboss")
            {
                melee.text = "???";
                ranged.text = "???";
            }
            hp.text = data.MaxHealth.ToString(CultureInfo.InvariantCulture);
            cruciballHp.text = data.MaxHealthCruciball.ToString(CultureInfo.InvariantCulture);
            researchPointsTotal.text = data.ResearchPointTotal.ToString();
            killXp.text = data.PointsOnKill.ToString(CultureInfo.InvariantCulture);
            lootXp.text = data.PointsOnLoot.ToString(CultureInfo.InvariantCulture);
            
            //save seeing this enemy in bestiary
            data.SeenInBestiary = true;
            data.SaveData();
            
            //anim off
            devNotesAnimator.gameObject.SetActive(false);
            descriptionAnimator.gameObject.SetActive(false);
            killAnimator.gameObject.SetActive(false);
            lootAnimator.gameObject.SetActive(false);
            cardAnimator.gameObject.SetActive(false);

            cardBackground.gameObject.SetActive(false);
            cardForeground.gameObject.SetActive(false);
            enemyWobble.enabled = false;
            enemyShine.enabled = false;
            
            //trophy image
            killTrophyMissing.enabled = data.Killed <= 0;
            lootTrophyMissing.enabled = data.LootDrop <= 0;
            cardTrophyMissing.enabled = data.CardDrop <= 0;
            
            //background image
            areaBackground.sprite = data.location switch
            {
                Battle.Enemies.EnemyData.LocationTypes.FOREST => forestImage,
                Battle.Enemies.EnemyData.LocationTypes.CASTLE => castleImage,
                Battle.Enemies.EnemyData.LocationTypes.MINES => minesImage,
                _ => null
            };

            var cardObtained = data.CardDrop > 0;
            // With no earlier record there is nothing to compare against, so every element is set
            // straight to its current state with no tweens or stamps.
            if (previous == null)
            {
                Debug.Log("Previous data is null!");
                researchPointsCurrent.text = data.ResearchProgress.ToString();
                // The slider shows the fraction of research done, so 6 of 10 points gives 0.6.
                researchSlider.value = (float)data.ResearchProgress / data.ResearchPointTotal;
                    
                devNotesAnimator.gameObject.SetActive(data.ResearchProgress >= data.ResearchPointTotal);
                // The description unlocks at half the total and the dev notes at the full total;
                // with a total of 10, reaching 5 reveals the description and reaching 10 reveals
                // the notes.
                descriptionAnimator.gameObject.SetActive(data.ResearchProgress >= data.ResearchPointTotal / 2f);
                lootAnimator.gameObject.SetActive(data.LootDrop > 0);
                killAnimator.gameObject.SetActive(data.Killed > 0);
                cardAnimator.gameObject.SetActive(cardObtained);
                cardBackground.gameObject.SetActive(cardObtained);
                cardForeground.gameObject.SetActive(cardObtained);
                enemyWobble.enabled = cardObtained;
                enemyShine.enabled = cardObtained;
            }
            else
            {
                researchPointsCurrent.text = previous.ResearchProgress.ToString();
                // The counter text starts at the old value and counts up to the new one over one
                // second.
                researchPointsCurrent.DOCounter(previous.ResearchProgress, data.ResearchProgress, 1f, false).SetDelay(TWEEN_DELAY);
                var prev = (float)previous.ResearchProgress / data.ResearchPointTotal;
                var curr = (float)data.ResearchProgress / data.ResearchPointTotal;
                researchSlider.value = prev;
                // The slider tween is kept so that reveal callbacks can be attached to its
                // completion.
                var r = researchSlider.DOValue(curr, 1f).SetDelay(TWEEN_DELAY);
            
                var shouldShowDev = data.ResearchProgress >= data.ResearchPointTotal;
                var shouldShowDesc = (data.ResearchProgress >= data.ResearchPointTotal / 2f);

                // No research was gained, so unlocked sections appear already stamped.
                if (previous.ResearchProgress == data.ResearchProgress)
                {
                    devNotesAnimator.gameObject.SetActive(shouldShowDev);
                    if(shouldShowDev) _setAnimatorsToEnd.Enqueue(devNotesAnimator);

                    descriptionAnimator.gameObject.SetActive(shouldShowDesc);
                    if(shouldShowDesc) _setAnimatorsToEnd.Enqueue(descriptionAnimator);
                }
                else
                {
                    // Only crossing the halfway mark queues the description stamp, and only after
                    // the slider finishes (total 10, 3 before and 6 now). Otherwise the
                    // description is simply shown or hidden by current progress.
                    if (previous.ResearchProgress < data.ResearchPointTotal / 2f &&
                        data.ResearchProgress >= data.ResearchPointTotal / 2f)
                    {
                        r.onComplete += () =>
                        {
                            _animatorQueue.Enqueue(descriptionAnimator);
                        };
                    }
                    else
                    {
                        descriptionAnimator.gameObject.SetActive(data.ResearchProgress >= data.ResearchPointTotal / 2f);
                    }

                    // The same rule applies to the dev notes at the full total: 9 before and 10
                    // now queues the stamp once the slider tween completes.
                    if (previous.ResearchProgress < data.ResearchPointTotal &&
                        data.ResearchProgress >= data.ResearchPointTotal)
                    {
                        r.onComplete += () =>
                        {
                            _animatorQueue.Enqueue(devNotesAnimator);
                        };
                    }
                    else
                    {
                        devNotesAnimator.gameObject.SetActive(data.ResearchProgress >= data.ResearchPointTotal);
                    }

                }

                // A first kill, first loot and first card each queue a fresh stamp. These are
                // queued right away, so they come before any research stamps added when the slider
                // completes.
                if (previous.Killed == 0 && data.Killed > 0)
                {
                    _animatorQueue.Enqueue(killAnimator);
                }
                else
                {
                    killAnimator.gameObject.SetActive(data.Killed > 0);
                    if(data.Killed > 0) _setAnimatorsToEnd.Enqueue(killAnimator);
                }
                
                if (previous.LootDrop == 0 && data.LootDrop > 0)
                {
                    _animatorQueue.Enqueue(lootAnimator);
                }
                else
                {
                    lootAnimator.gameObject.SetActive(data.LootDrop > 0);
                    if(data.LootDrop > 0) _setAnimatorsToEnd.Enqueue(lootAnimator);
                }
                
                if (previous.CardDrop == 0 & cardObtained)
                {
                    _animatorQueue.Enqueue(cardAnimator);
                }
                else
                {
                    cardAnimator.gameObject.SetActive(cardObtained);
                    if(cardObtained) _setAnimatorsToEnd.Enqueue(cardAnimator);
                }
                
                // In both branches, card art and the enemy's wobble and shine effects follow
                // current card ownership.
                cardBackground.gameObject.SetActive(cardObtained);
                cardForeground.gameObject.SetActive(cardObtained);
                enemyWobble.enabled = cardObtained;
                enemyShine.enabled = cardObtained;

                
                // Copies current values into the record passed in, so the next view compares
                // against this one.
                previous.Update(data);
            }
        }

        /// <summary>
        /// Each frame, stamps set to end jump to their last frame first. Then at most one queued
        /// stamp starts, once the delay has run out.
        /// </summary>
        private void Update()
        {
            while (_setAnimatorsToEnd.TryDequeue(out var animator))
            {
                // Layer 0 at normalized time 1 shows the finished stamp without playing it.
                animator.Play("stamp_animation", 0, 1f);
            }

            // delayBetweenAnimators starts at zero, so the first queued stamp plays at once.
            if (_animatorQueue.Count > 0 && delayBetweenAnimators <= 0f)
            {
                _currentAnimator = _animatorQueue.Dequeue();
                if (_currentAnimator == devNotesAnimator || _currentAnimator == descriptionAnimator)
                {
                    // Research stamps get a longer pause (0.75 s) than trophy stamps (0.25 s)
                    // before the next one starts; a queued kill then loot plays the loot stamp
                    // about 0.25 s after the kill stamp.
                    delayBetweenAnimators = .75f;
                }
                else
                {
                    delayBetweenAnimators = .25f;
                }
                _currentAnimator.gameObject.SetActive(true);
                _currentAnimator.Play("stamp_animation");
            }
            else if(_animatorQueue.Count > 0)
            {
                // The delay only counts down while stamps are waiting, so any leftover delay
                // carries over to the next batch.
                delayBetweenAnimators -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Stops the research counter and slider tweens when the overlay is hidden.
        /// </summary>
        private void OnDisable()
        {
            researchSlider.DOKill();
            researchPointsCurrent.DOKill();
        }

        private float delayBetweenAnimators;
        private float _timer;
        private Animator _currentAnimator;
    }
}
