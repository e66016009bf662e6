/*
 * Drives one class tab on the progress screen: it shows the class portrait, lock state and
 * cruciball level, and forwards clicks to the manager, which decides which tabs fold, unfold or
 * return to idle. Fold, Unfold and AnimateToIdle remember the last state set and fire an Animator
 * trigger only when it changes. They also flag the frame, so Clicked ignores input until Update
 * clears the flag one frame later.
 */
using Achievements;
using PeglinUI.Encirclepedia;
using Saving;
using Sirenix.Serialization;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
using Peglin.ClassSystem;
using Image = UnityEngine.UI.Image;

namespace PeglinUI.Encirclepedia
{
    public class ClassTab : MonoBehaviour
    {
        public Image characterSprite;
        public Animator tabAnimator;
        public Image tabBackground;

        public TextMeshProUGUI cruciballDisplay;
        
        public Class character;
        /// <summary>
        /// Trigger names are hashed once for use with SetTrigger.
        /// </summary>
        private static readonly int UNFOLD_TRIGGER = Animator.StringToHash("unfold");
        private static readonly int FOLD_TRIGGER = Animator.StringToHash("fold");
        private static readonly int IDLE_TRIGGER = Animator.StringToHash("idle");

        private enum TabState
        {
            FOLDED, IDLE, UNFOLDED
        }

        /// <summary>
        /// The last state requested, not the state the Animator is actually in.
        /// </summary>
        private TabState _tabState = TabState.IDLE;
        private bool _animTriggeredThisFrame;
        private bool _isUnlocked;
        private OverallProgressManager _manager;

        public void Initialize(ClassSystem.ClassInfo info, OverallProgressManager manager)
        {
            character = info.characterClass;
            _isUnlocked = info.ClassUnlocked();
            characterSprite.sprite = _isUnlocked ? info.classSprite : info.lockedSprite;
            // Locked classes show the locked sprite as a black silhouette.
            if(!_isUnlocked) characterSprite.color = Color.black;
            _manager = manager;

            tabBackground.sprite = info.tabSprite;
            var cruciballLevel = PersistentPlayerData.Instance.CruciballLevels[info.characterClass];
            // A level of zero hides the whole cruciball badge by deactivating its parent.
            if (cruciballLevel > 0)
            {
                cruciballDisplay.text = cruciballLevel.ToString();
            }
            else
            {
                cruciballDisplay.transform.parent.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (_animTriggeredThisFrame)
            {
                //Wait one frame to begin checking if something is playing so as to not trigger a playing animation this frame
                _animTriggeredThisFrame = false;
                return;
            }
        }

        public void Clicked()
        {
            if (!_isUnlocked) return;
            // While tab_neutral is playing, the click always goes through. Otherwise it is dropped
            // if a trigger was just set or any animation is still running.
            if (!AnimatorUtils.AnimationIsPlaying(tabAnimator, "tab_neutral"))
            {
                //Because we're using a neutral animation that includes 2 neutral states
                //We handle this scenario separately here so we don't accidentally lock out our tab.
                if (_animTriggeredThisFrame) return;
                if (AnimatorUtils.AnyAnimationIsPlaying(tabAnimator)) return;    
            }
            
            _manager.OnClassTabClicked(this);
        }

        public void Unfold()
        {
            // A repeated call with the same state sets no second trigger, so the Animator does not
            // queue a duplicate.
            if (_tabState == TabState.UNFOLDED) return;
            tabAnimator.SetTrigger(UNFOLD_TRIGGER);
            _tabState = TabState.UNFOLDED;
            _animTriggeredThisFrame = true;
        }

        public void Fold()
        {
            if (_tabState == TabState.FOLDED) return;
            tabAnimator.SetTrigger(FOLD_TRIGGER);
            _tabState = TabState.FOLDED;
            _animTriggeredThisFrame = true;
        }

        public void AnimateToIdle()
        {
            if (_tabState == TabState.IDLE) return;
            tabAnimator.SetTrigger(IDLE_TRIGGER);
            _tabState = TabState.IDLE;
            _animTriggeredThisFrame = true;
        }
    }
}
