/*
 * Pause menu helper for debug builds only. Clicking one button several times swaps the regular and
 * debug button groups, and a skip button ends the current battle as a victory.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DebugButtonController : MonoBehaviour
{
    public PauseMenu _pauseMenu;
    public GameObject regularButtons;
    public GameObject debugButtons;
    public GameObject skipBattleButton;

    int _numClicked;

    public void Awake()
    {
        // Remove debug logic if build
        if (!Debug.isDebugBuild) 
        { 
            // Disabling the component stops Unity callbacks, but public methods can still be
            // called, so each of them checks the build type again.
            enabled = false; 
            return;
        }

        // The skip button is shown only when the active scene is named Battle.
        skipBattleButton.SetActive(SceneManager.GetActiveScene().name == "Battle");
    }

    public void DebugButtonClicked()
    {
        if (Debug.isDebugBuild)
        {
            _numClicked += 1;

            if (_numClicked >= 3)
            {
                // From the third click on, odd counts show the debug buttons and even counts show
                // the regular ones: click 3 shows debug, click 4 shows regular, click 5 shows
                // debug.
                debugButtons.SetActive(_numClicked % 2 != 0);
                regularButtons.SetActive(_numClicked % 2 == 0);
            }
        }
    }

    public void SkipBattle()
    {
        if (Debug.isDebugBuild)
        {
            debugButtons.SetActive(false);
            _pauseMenu.Resume();

            GameObject.FindGameObjectWithTag("GameController").GetComponent<BattleController>().TriggerVictory();
            // After victory is triggered, every peg found in the scene is hidden.
            Peg[] pegs = FindObjectsOfType<Peg>();
            for (int i = 0; i < pegs.Length; i++)
            {
                pegs[i].gameObject.SetActive(false);
            }
        }
    }
}
