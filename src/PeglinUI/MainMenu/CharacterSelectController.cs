/*
 * Builds the main-menu row of selectable characters once achievements are loaded and tracks which
 * one is selected. Arrow scrolling and mouse clicks both end in ChangeClass(int), which deselects
 * the old instance, selects the new one and raises OnSelectedClassChanged. It also answers
 * MainMenuRandomOrbDrop's static events by sending the nearest unlocked character that is not
 * already dropping an orb to walk to a point or drop an orb there. If no character is free it
 * raises OnOrbDropRequestFailed. After Play is clicked the characters are disabled and every
 * scroll or change call returns early. The static NumClassesUnlocked is set to the number of
 * characters built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Peglin.ClassSystem;
using Saving;
using PeglinUI.LoadoutManager;
using PeglinUtils;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.MainMenu
{
    public class CharacterSelectController : MonoBehaviour
    {
        public Button leftArrow;
        public Button rightArrow;
        /// <summary>
        /// Guards EnableUnlockedCharacters so the characters are built once, since both Start and
        /// the achievements-loaded event can call it.
        /// </summary>
        bool _classesLoaded;

        /// <summary>
        /// Filled in step with _availableCharacters, in the same order. This list is scanned for
        /// the nearest character, while the other is indexed by _currentClassIndex.
        /// </summary>
        List<SelectableCharacter> _characterSelectInstances = new List<SelectableCharacter>();
        public GameObject[] characterSelectPrefabs;

        public Class currentlySelectedClass;

        public delegate void SelectedClassChanged(SelectableCharacter newClass);
        public SelectedClassChanged OnSelectedClassChanged = (newClass) => {};

        public SelectableCharacter currentlySelectedInstance { get; protected set; }

        /// <summary>
        /// Reads currentlySelectedInstance, so it has a value only after EnableUnlockedCharacters
        /// has set that instance.
        /// </summary>
        public bool currentlySelectedClassUnlocked { get { return currentlySelectedInstance.IsUnlocked; } }

        [HideInInspector]
        public bool isInLoadoutShowcase = false;

        public float initialSpacing = 3f;

        public float loadoutShowcasePositionX = 9.5f;

        public static System.Action OnOrbDropRequestFailed = () => {};

        /// <summary>
        /// Static, starting at 1 until EnableUnlockedCharacters overwrites it with the prefab
        /// count. MainMenuRandomOrbDrop compares its orb counts against it.
        /// </summary>
        public static int NumClassesUnlocked = 1;

        List<SelectableCharacter> _availableCharacters = new List<SelectableCharacter>();

        void OnEnable()
        {
            // Each subscription here is removed in OnDisable, so a disabled controller gets no
            // events from these static sources.
            MainMenuRandomOrbDrop.OnNextDropPosChosen += ChooseCharacterToMove;
            MainMenuRandomOrbDrop.OnPachinkoBallDropRequest += TellCharacterToDropOrb;
            PersistentPlayerData.OnAchievementsLoaded += EnableUnlockedCharacters;
            LoadoutManager.LoadoutManager.OnPlayClicked += DisableCharacterSelection;
        }

        /// <summary>
        /// Runs when Play is clicked. It stops the characters responding and sets _playClicked,
        /// which every scroll and change path checks.
        /// </summary>
        void DisableCharacterSelection()
        {
            foreach (SelectableCharacter character in _characterSelectInstances) {
                character.enabled = false;
            }

            _playClicked = true;
        }

        void OnDisable()
        {
            MainMenuRandomOrbDrop.OnNextDropPosChosen -= ChooseCharacterToMove;
            MainMenuRandomOrbDrop.OnPachinkoBallDropRequest -= TellCharacterToDropOrb;
            PersistentPlayerData.OnAchievementsLoaded -= EnableUnlockedCharacters;
            LoadoutManager.LoadoutManager.OnPlayClicked -= DisableCharacterSelection;
        }

        IEnumerator Start()
        {
            // Waits until the end of the frame. If achievements were already loaded before
            // OnEnable subscribed, the event will not fire again, so the characters are built here
            // instead.
            yield return WaitObjectAllocator.waitForEndOfFrame;

            if (PersistentPlayerData.Instance.AchievementsLoaded && !_classesLoaded) {
                EnableUnlockedCharacters();
            }
        }

        int _currentClassIndex = 0;
        bool _playClicked = false;

        /// <summary>
        /// Wraps around: with 3 characters at index 2, the next index is 0.
        /// </summary>
        public void ScrollClassRight()
        {
            if (_playClicked)
                return;
            int numUnlocked = _availableCharacters.Count;
            if (_currentClassIndex + 1 >= numUnlocked) {
                _currentClassIndex = 0;
            }
            else {
                _currentClassIndex++;
            }
            ChangeClass(_currentClassIndex);
        }

        /// <summary>
        /// Wraps around the other way: with 3 characters at index 0, the next index is 2.
        /// </summary>
        public void ScrollClassLeft()
        {
            if (_playClicked)
                return;
            int numUnlocked = _availableCharacters.Count;
            if (_currentClassIndex - 1 < 0) {
                _currentClassIndex = numUnlocked - 1;
            }
            else {
                _currentClassIndex--;
            }
            ChangeClass(_currentClassIndex);
        }

        /// <summary>
        /// Needs currentlySelectedInstance to be set, so it only works after
        /// EnableUnlockedCharacters. It deselects the old instance before it assigns and selects
        /// the new one.
        /// </summary>
        void ChangeClass(int index)
        {
            if (isInLoadoutShowcase)
                return;

            if (_playClicked)
                return;

            currentlySelectedInstance.DeselectCharacter();
            
            currentlySelectedClass = _availableCharacters[index].characterClass;
            currentlySelectedInstance = _availableCharacters[index];
            currentlySelectedInstance.SelectCharacter();
            _currentClassIndex = index;

            OnSelectedClassChanged?.Invoke(currentlySelectedInstance);
        }

        /// <summary>
        /// Mouse-selection path. It matches by characterClass and then goes through the index
        /// overload, so _currentClassIndex stays in step with the selection.
        /// </summary>
        void ChangeClass(SelectableCharacter character)
        {
            if (_playClicked)
                return;

            // Find the index again

            for (int i = 0; i < _availableCharacters.Count; i++) {
                if (_availableCharacters[i].characterClass == character.characterClass) {
                    ChangeClass(i);
                    return;
                }
            }

            Debug.LogError($"Asked for class not in our available class list {character.characterClass}");
            return;
        }

        /// <summary>
        /// Handler for OnNextDropPosChosen. The nearest eligible character walks to the chosen
        /// position, and nothing happens if none qualifies.
        /// </summary>
        void ChooseCharacterToMove(Vector2 pos)
        {
            SelectableCharacter chosenCharacter = FindClosestPeglin(pos, true);
            
            if (chosenCharacter != null) {
                chosenCharacter.MoveToPoint(pos);
            }
        }

        /// <summary>
        /// Linear scan over all instances, skipping locked characters and those already dropping an
        /// orb. A strict less-than means the earlier character in the list wins a tie. Returns null
        /// when none qualifies.
        /// </summary>
        SelectableCharacter FindClosestPeglin(Vector2 pos, bool idle = false)
        {
            float closestDist = float.MaxValue;
            SelectableCharacter closestChar = null;

            foreach (SelectableCharacter character in _characterSelectInstances) {
                if (!character.droppingOrb && character.IsUnlocked) {
                    Vector3 diff = character.transform.position - (Vector3)pos;
                    float dist = diff.magnitude;
                    if (dist < closestDist) {
                        closestDist = dist;
                        closestChar = character;
                    }
                }
            }

            return closestChar;
        }

        /// <summary>
        /// Handler for a drop request. Raising OnOrbDropRequestFailed when no character is free
        /// lets MainMenuRandomOrbDrop retry or count the failure.
        /// </summary>
        void TellCharacterToDropOrb(Vector2 pos)
        {
            SelectableCharacter chosenCharacter = FindClosestPeglin(pos, true);
            
            if (chosenCharacter != null) {
                chosenCharacter.MoveAndDropOrb(pos);
            }
            else {
                OnOrbDropRequestFailed?.Invoke();
            }
        }

        void EnableUnlockedCharacters()
        {
            if (_classesLoaded)
                return;
            _classesLoaded = true;

            int currentIndex = 0;
            foreach (var chr in characterSelectPrefabs) {
                var chrInst = Instantiate(chr.gameObject, transform);
                // Post-increment spaces the prefabs by initialSpacing per slot. With spacing 3,
                // the third prefab moves 6 units to the right.
                chrInst.transform.position += initialSpacing * currentIndex++ * Vector3.right;

                var sChar = chrInst.GetComponent<SelectableCharacter>();
                var renderer = chrInst.GetComponentInChildren<SpriteRenderer>();
                sChar.OnClassMouseSelected += ChangeClass;
                // currentIndex has already been incremented here, so the sorting orders are 1, 2,
                // 3 and so on, and later characters draw above earlier ones.
                renderer.sortingOrder = currentIndex;

                sChar.loadoutShowcasePositionX = loadoutShowcasePositionX;

                _characterSelectInstances.Add(sChar);

                _availableCharacters.Add(sChar);
            }

            // Every prefab counts as unlocked here, so this is the total number instantiated.
            NumClassesUnlocked = currentIndex;
            // Selects the first character directly rather than through ChangeClass, because there
            // is no previous instance to deselect yet. _currentClassIndex stays at 0 to match.
            currentlySelectedClass = _characterSelectInstances[0].characterClass;
            currentlySelectedInstance = _characterSelectInstances[0];
            currentlySelectedInstance.gameObject.SetActive(true);
            currentlySelectedInstance.SelectCharacter();
            OnSelectedClassChanged?.Invoke(currentlySelectedInstance);
        }
    }
}
