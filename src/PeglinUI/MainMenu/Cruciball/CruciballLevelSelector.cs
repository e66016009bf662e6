/*
 * Lets the player turn cruciball on or off and pick its level for the class chosen in character
 * select. Each class change reads that class's completed level from persistent player data, or -1
 * when the release demo is active or the platform needs an unpurchased IAP unlock. It then shows
 * or hides the toggle, custom loadout and play buttons and the wheel. The raise and lower buttons
 * cycle the saved selection between 1 and completed + 1, capped at 16. Each change is written both
 * to PersistentPlayerData and to cruciballManager.currentCruciballLevel, and the wheel rotates to
 * match. Awake subscribes, Start runs Init, and OnEnable reruns Init when the demo flag has
 * changed.
 */
using DG.Tweening;
using NaughtyAttributes;
using Saving;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tween = DG.Tweening.Tween;

namespace PeglinUI.MainMenu.Cruciball
{
    // handles cruciball display and selection
    public class CruciballLevelSelector : MonoBehaviour
    {
        [Header("References")] public global::Cruciball.CruciballManager cruciballManager;

        public CharacterSelectController characterSelectController;

        public Button cruciballToggleButton;

        /// <summary>
        /// Anchored Y the toggle button tweens to when cruciball can be used; the hidden height is
        /// the button's local Y captured in Awake.
        /// </summary>
        private const float CRUCIBALL_BUTTON_SHOWN_HEIGHT = -5;
        private float _cruciballButtonHiddenHeight;
        
        private TMP_Text _cruciballToggleText;

        [Header("Params")] public Color cruciballActiveTextColor = Color.white;
        public Color cruciballInactiveTextColor = Color.gray;

        /// <summary>
        /// Wheel rotation tween length in seconds; not serialized, so it can't be set in the
        /// inspector.
        /// </summary>
        private float _cruciballRotateDuration = .45f;

        public float fadeTime = .35f;
        public float cruciballButtonMoveTime = .35f;

        /// <summary>
        /// Rotation in degrees added before the slice steps; see the formula in
        /// UpdateCruciballSelection.
        /// </summary>
        public float slicePositionOffset = -2;
        /// <summary>
        /// Degrees per slice; Init overwrites this 5 with 18 before any rotation is computed.
        /// </summary>
        private float _sliceWidth = 5;
        private bool cruciballActive = true;

        /// <summary>
        /// Highest completed cruciball level for the selected class; -1 marks cruciball as
        /// unavailable, so the toggle button stays hidden and the selector stays off.
        /// </summary>
        private int currentClassCompletedCruciballLevel = -1;

        private int _selectedCruciballLevel;
        
        public TMP_Text currentLevelDescText;

        public Button lowerLevelButton, raiseLevelButton;

        public GameObject cruciballSliceContainer;

        public Image[] cruciballCompletedSlices;

        private CanvasGroup _wheelCanvas;

        private RectTransform _cruciballToggleButtonRect;

        public CruciballParticleToggle cruciballParticleToggle;
        
        public CruciballNumberDisplayManager CruciballNumberDisplay;
        
        [ReorderableList]
        public string[] cruciballDescriptionKeys;
        
        public Image cruciballCompleteOverlay;

        public Button customLoadoutButton;

        public Button playButton;

        private void Awake()
        {
            // The wheel is shown and hidden by fading this parent CanvasGroup's alpha rather than
            // by deactivating objects.
            _wheelCanvas = GetComponentInParent<CanvasGroup>();
            _cruciballToggleButtonRect = cruciballToggleButton.GetComponent<RectTransform>();
            // Taken before any tween moves the button, so it is the resting (hidden) position.
            _cruciballButtonHiddenHeight = cruciballToggleButton.transform.localPosition.y;
            _cruciballToggleText = cruciballToggleButton.GetComponentInChildren<TMP_Text>();
            _cruciballToggleText.color = cruciballInactiveTextColor;
            // Removed only in OnDestroy, so class changes are still handled while this component
            // is disabled.
            characterSelectController.OnSelectedClassChanged += ClassChanged;
        }

        // used for demo mode changes
        private void OnEnable()
        {
            // _demoMode holds the demo flag from the last ClassChanged, so a flag change while
            // disabled refreshes visibility on the next enable.
            if (ReleaseDemoManager.ReleaseDemoActive != _demoMode)
            {
                Init();
            }
        }

        private void OnDestroy()
        {
            characterSelectController.OnSelectedClassChanged -= ClassChanged;
        }
        
        private void Start()
        {
            Init();
        }

        private void Init()
        {
            // Must be set before ClassChanged, which can reach UpdateCruciballSelection and use
            // the width.
            _sliceWidth = 18;
            ClassChanged(characterSelectController.currentlySelectedClass, characterSelectController.currentlySelectedClassUnlocked);
        }

        private void ClassChanged(SelectableCharacter character)
        {
            ClassChanged(character.characterClass, character.IsUnlocked);
        }
        
        private Peglin.ClassSystem.Class _selectedClass;

        /// <summary>
        /// Three cases: a locked class hides everything including play; an unavailable cruciball
        /// (-1) forces run level 0 but allows play; otherwise the saved selection decides whether
        /// the wheel starts shown.
        /// </summary>
        private void ClassChanged(Peglin.ClassSystem.Class newClass, bool unlocked)
        {
            _selectedClass = newClass;
            
            // if release demo active, hide all cruciball features
            if (ReleaseDemoManager.ReleaseDemoActive || IAPManager.PlatformRequiresIAPUnlock && !IAPManager.FullGamePurchased)
            {
                // The demo or IAP restriction overrides any saved progress for the class.
                currentClassCompletedCruciballLevel = -1;
            }
            else
            {
                currentClassCompletedCruciballLevel = PersistentPlayerData.Instance.CruciballLevels[newClass];
            }

            _demoMode = ReleaseDemoManager.ReleaseDemoActive;

            if (!unlocked)
            {
                HideCruciballSelect();
                cruciballToggleButton.enabled = false;
                customLoadoutButton.enabled = false;
                customLoadoutButton.gameObject.SetActive(false);
                cruciballToggleButton.GetComponent<RectTransform>()
                    .DOAnchorPosY(_cruciballButtonHiddenHeight, cruciballButtonMoveTime);
                playButton.gameObject.SetActive(false);
            }
            else if (currentClassCompletedCruciballLevel < 0)
            {
                HideCruciballSelect();
                // Clears any leftover cruciball level on the run for this class.
                cruciballManager.SetRunCruciballLevelAndClass(0, _selectedClass);
                cruciballToggleButton.enabled = false;
                cruciballToggleButton.GetComponent<RectTransform>()
                    .DOAnchorPosY(_cruciballButtonHiddenHeight, cruciballButtonMoveTime);
                customLoadoutButton.enabled = false;
                customLoadoutButton.gameObject.SetActive(false);
                playButton.gameObject.SetActive(true);
            }
            else if (currentClassCompletedCruciballLevel >= 0 || PersistentPlayerData.Instance.CruciballActive)
            {
                customLoadoutButton.enabled = true;
                customLoadoutButton.gameObject.SetActive(true);
                
                var lastSelected = PersistentPlayerData.Instance.GetSelectedCruciballLevel(_selectedClass);

                // A saved selection above 0 switches cruciball back on with that level; 0 leaves
                // it off and the run level at 0.
                if (lastSelected > 0)
                {
                    PersistentPlayerData.Instance.CruciballActive = true;
                    cruciballManager.SetRunCruciballLevelAndClass(lastSelected, _selectedClass);
                    ShowCruciballSelect();
                }
                else
                {
                    PersistentPlayerData.Instance.CruciballActive = false;
                    HideCruciballSelect();
                    cruciballManager.SetRunCruciballLevelAndClass(0, _selectedClass);
                }

                cruciballToggleButton.enabled = true;
                cruciballToggleButton.GetComponent<RectTransform>()
                    .DOAnchorPosY(CRUCIBALL_BUTTON_SHOWN_HEIGHT, cruciballButtonMoveTime);

                playButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// When active, this turns cruciball off; when inactive, it turns on only for a class with
        /// a completed level of 0 or more. ShowCruciballSelect sets the persisted flag to true.
        /// </summary>
        public void ToggleCruciballActive()
        {
            if (PersistentPlayerData.Instance.CruciballActive)
            {
                PersistentPlayerData.Instance.CruciballActive = false;
                HideCruciballSelect();
            }
            else if (currentClassCompletedCruciballLevel >= 0)
            {
                ShowCruciballSelect();
            }
        }

        private void HideCruciballSelect()
        {
            // Zeroing the manager level makes the next ShowCruciballSelect reload the saved
            // selection. The persisted CruciballActive flag is left for the caller to set.
            cruciballManager.currentCruciballLevel = 0;
            _wheelCanvas.DOFade(0f, fadeTime);
            _cruciballToggleText.color = cruciballInactiveTextColor;
            cruciballParticleToggle.DisableSystem();
        }

        private bool _demoMode = false;

        private void ShowCruciballSelect()
        {
            // Only a zero manager level triggers a reload: the saved selection is raised to at
            // least 1 and written back, so the saved selection and the manager agree. Example:
            // saved 0 becomes 1 in both.
            if (cruciballManager.currentCruciballLevel == 0)
            {
                cruciballManager.currentCruciballLevel =
                    Mathf.Max(PersistentPlayerData.Instance.GetSelectedCruciballLevel(_selectedClass), 1);
                PersistentPlayerData.Instance.SetLastSelectedCruciball(_selectedClass,
                    cruciballManager.currentCruciballLevel);
            }

            PersistentPlayerData.Instance.CruciballActive = true;

            _wheelCanvas.DOFade(1f, fadeTime);
            _cruciballToggleText.color = cruciballActiveTextColor;
            
            for (int i = 0; i < cruciballCompletedSlices.Length; i++)
            {
                // Slice i is opaque when i is below the completed level; indices 16 and up are
                // always opaque. With completed 3, slices 0–2 and 16+ show and 3–15 fade out.
                var temp = i < currentClassCompletedCruciballLevel;

                var lastSlice = i >= 16;

                float alpha = temp || lastSlice ? 1 : 0;
                cruciballCompletedSlices[i].DOFade(alpha, fadeTime);
            }

            // With nothing completed the cap is min(0 + 1, 16) = 1, so only level 1 exists and the
            // arrows are hidden.
            if (currentClassCompletedCruciballLevel <= 0)
            {
                lowerLevelButton.gameObject.SetActive(false);
                raiseLevelButton.gameObject.SetActive(false);
            }
            else
            {
                lowerLevelButton.gameObject.SetActive(true);
                raiseLevelButton.gameObject.SetActive(true);
            }

            cruciballParticleToggle.EnableSystem();

            UpdateCruciballSelection();
        }

        /// <summary>
        /// Steps down and wraps past 1 to the highest selectable level. Example: completed 5,
        /// selected 1 gives 0, which wraps to min(6, 16) = 6; with completed 20 it wraps to 16.
        /// </summary>
        public void LowerCruciballLevel()
        {
            int old = PersistentPlayerData.Instance.GetSelectedCruciballLevel(_selectedClass);
            int newVal = old - 1;

            if (newVal <= 0)
            {
                newVal = Mathf.Min(currentClassCompletedCruciballLevel + 1, 16);
            }

            PersistentPlayerData.Instance.SetLastSelectedCruciball(_selectedClass, newVal);
            cruciballManager.currentCruciballLevel = newVal;

            // Wrapping can land on the same value, e.g. when only level 1 is selectable; the wheel
            // is left alone then.
            if (old != newVal)
            {
                UpdateCruciballSelection();
            }
        }

        /// <summary>
        /// Steps up and wraps past the cap to 1. Example: completed 2 caps at 3, so selected 3
        /// gives 4, which wraps to 1.
        /// </summary>
        public void RaiseCruciballLevel()
        {
            int old = PersistentPlayerData.Instance.GetSelectedCruciballLevel(_selectedClass);
            int newVal = old + 1;

            int max = Mathf.Min(currentClassCompletedCruciballLevel + 1, 16);
            
            if (newVal > max)
            {
                newVal = 1;
            }

            PersistentPlayerData.Instance.SetLastSelectedCruciball(_selectedClass, newVal);
            cruciballManager.currentCruciballLevel = newVal;

            if (old != newVal)
            {
                UpdateCruciballSelection();
            }
        }

        /// <summary>
        /// Kept so a newer rotation can stop the one still running.
        /// </summary>
        private Tween currentWheelTween;

        /// <summary>
        /// Reads the saved selection rather than the manager level; callers set both together
        /// before calling this.
        /// </summary>
        private void UpdateCruciballSelection()
        {
            var level = PersistentPlayerData.Instance.GetSelectedCruciballLevel(_selectedClass);
            if (level > 0)
            {
                // Keys are indexed by level - 1, so cruciballDescriptionKeys needs an entry for
                // every level the buttons can reach, up to 16.
                currentLevelDescText.text = $"{level}. {I2.Loc.LocalizationManager.GetTranslation($"Cruciball/{cruciballDescriptionKeys[level -1]}", true, 0, true, true)}";
                CruciballNumberDisplay.UpdateDisplay(level);

            
                    // Centers on the level's slice: offset + half a slice + (level - 1) slices.
                    // With the defaults -2 and 18, level 3 gives -2 + 9 + 36 = 43 degrees.
                    float targetWheelRotation = slicePositionOffset + (_sliceWidth / 2) + ((level - 1) * _sliceWidth);

                    if (currentWheelTween != null)
                    {
                        // Without this kill, fast clicks would leave two rotation tweens on the
                        // same transform at once.
                        currentWheelTween.Kill();
                    }

                    currentWheelTween = transform
                        .DORotate(Vector3.forward * targetWheelRotation, _cruciballRotateDuration);

            }
        }

        /// <summary>
        /// Reports the persisted flag, so the answer matches what ToggleCruciballActive and
        /// ClassChanged last stored.
        /// </summary>
        public bool GetCruciballActive()
        {
            return PersistentPlayerData.Instance.CruciballActive;
        }
    }
}
