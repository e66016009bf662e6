/*
 * Builds the run history list. On Awake it loads saved run stats if none are in memory, creates a
 * RunSummaryLine for each stored run starting from the last, and links their buttons with explicit
 * up and down navigation. One button slides the book left to the details page and back again.
 * After each slide finishes, the button's listener, arrow text, controller icon and Rewired action
 * switch to the opposite direction. _tweenPlaying blocks a second slide until the current one
 * completes.
 */
using System;
using System.Collections.Generic;
using ClassSystem;
using DG.Tweening;
using I2.Loc;
using Loading;
using PeglinUI.ControllerSupport;
using PeglinUI.MainMenu;
using PeglinUI.RunSummary;
using Stats;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.Encirclepedia
{
    public class RunSummaryList : MonoBehaviour
    {
        public GameObject runSummaryLinePrefab;
        public Transform runSummaryLineContainer;
        public RunStatisticsDetails runStatsDetails;
        public RectTransform menuBook;
        public Button moveCameraButton;
        public TextMeshProUGUI moveCameraText;
        public ControllerIconMapping rightPageMapping;
        public ControllerIconMapping leftPageMapping;
        public ButtonGraphicMapper buttonGraphicMapper;

        readonly string MOVE_RIGHT_ARROW = ">";
        readonly string MOVE_LEFT_ARROW = "<";
        Tween _tween;
        bool _tweenPlaying;
        public ClassInfo[] classInfos;

        Button _previouslySelected;

        public void Awake()
        {
            if (AssetLoading.Instance.RunStats.Count == 0)
            {
                AssetLoading.Instance.LoadRunStats();
            }

            RunStats.RunStatsSaveData[] stats = AssetLoading.Instance.RunStats.ToArray();
            List<Button> runSummaryButtons = new List<Button>();
            // Walks backwards so the last stored run becomes the top row. For example, with 3 runs
            // the rows are stats[2], stats[1], stats[0].
            for (int i = stats.Length - 1; i >= 0; i--)
            {
                RunStats currentStats = new RunStats(stats[i]);
                GameObject runSummaryLineObject = Instantiate(runSummaryLinePrefab, runSummaryLineContainer);
                RunSummaryLine line = runSummaryLineObject.GetComponent<RunSummaryLine>();
                // A run whose class index has no ClassInfo is logged and skipped, so it adds no
                // button to the navigation chain.
                if (classInfos.Length-1 < (int)currentStats.selectedClass)
                {
                    Debug.LogError($"Index out of bounds for class {currentStats.selectedClass}"); 
                    continue;
                }

                line.Initialize(currentStats, classInfos[(int)currentStats.selectedClass], runStatsDetails, this);
                runSummaryButtons.Add(line.GetComponentInChildren<Button>());
            }

            for (int i = 0; i < runSummaryButtons.Count; i++)
            {
                // Explicit mode links only neighbouring rows: the first row has no up target and
                // the last has no down target, so selection stops at both ends.
                Navigation nav = new Navigation { mode = Navigation.Mode.Explicit };
                if (runSummaryButtons.Count > i+1)
                {
                    nav.selectOnDown = runSummaryButtons[i + 1];
                }

                if (i > 0)
                {
                    nav.selectOnUp = runSummaryButtons[i - 1];
                }
                
                runSummaryButtons[i].navigation = nav;
            }
            
            // Selects the first row when there is one.
            if (runSummaryButtons.Count > 0)
                EventSystem.current.SetSelectedGameObject(runSummaryButtons[0].gameObject);
            // At first the button slides toward the loadout; the tween callbacks then swap its
            // listener after every slide.
            moveCameraButton.onClick.AddListener(MoveCameraToLoadout);
        }

        public void MoveCameraToLoadout()
        {
            if (_tween != null && _tweenPlaying)
            {
                return;
            }
            // Slides to local x -250 over 0.75 s. The listener swap happens only in onComplete,
            // and until then the guard above ignores further clicks.
            _tween = menuBook.DOLocalMoveX(-250, 0.75f).SetEase(Ease.OutCubic);
            _tweenPlaying = true;
            _tween.onComplete += () =>
            {
                moveCameraText.text = MOVE_LEFT_ARROW;
                moveCameraButton.onClick.RemoveListener(MoveCameraToLoadout);
                moveCameraButton.onClick.AddListener(MoveCameraBack);
                buttonGraphicMapper.SetIconMapping(leftPageMapping);
                moveCameraButton.GetComponent<MapButtonToInput>()._rewiredAction = "MenuTabLeft";
                // Clears selection so no list row stays selected while the details page is in
                // view.
                EventSystem.current.SetSelectedGameObject(null);
                _tweenPlaying = false;
            };
        }

        public void MoveCameraBack()
        {
            if (_tween != null && _tweenPlaying)
            {
                return;
            }
            _tween = menuBook.DOLocalMoveX(0, 0.75f).SetEase(Ease.OutCubic);
            _tweenPlaying = true;
            
            _tween.onComplete += () =>
            {
                moveCameraText.text = MOVE_RIGHT_ARROW;
                moveCameraButton.onClick.RemoveListener(MoveCameraBack);
                moveCameraButton.onClick.AddListener(MoveCameraToLoadout);
                buttonGraphicMapper.SetIconMapping(rightPageMapping);
                moveCameraButton.GetComponent<MapButtonToInput>()._rewiredAction = "MenuTabRight";
                // Returns selection to the row whose details were last opened, or to nothing if no
                // row has opened them.
                EventSystem.current.SetSelectedGameObject(_previouslySelected?.gameObject);
                _tweenPlaying = false;
            };
        }

        public void SetPreviouslySelected(RunSummaryLine runSummaryLine)
        {
            // Stores the Button on the row's own GameObject for MoveCameraBack to reselect.
            _previouslySelected = runSummaryLine.GetComponent<Button>();
        }
    }
}
