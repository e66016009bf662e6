/*
 * Runs navigation rooms, where the player fires an orb into slots to pick the next map node.
 * Initialize spawns the orb. PrepareForNavigation arms it and sets up the left, right and optional
 * centre slots from the current node's children. A slot hit records the choice and fades out to
 * the next scene. Live pachinko balls are counted through static events, and when all of them are
 * destroyed without a slot hit, a new armed orb is spawned using the last aim.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Loading;
using Relics;
using Worldmap;
using Battle;
using PeglinUtils;

public class NavOnlyController : MonoBehaviour
{
    // Event actions raised during navigation
    public static Action NavigationTriggered = () => { };
    /// <summary>
    /// These actions start as empty lambdas, so direct calls such as NavigationStarted() work even
    /// when nothing has subscribed.
    /// </summary>
    public static Action NavigationStarted = () => { };
    public static Action NavigationReset = () => { };

    //Serialized Fields
    [SerializeField] RelicManager _relicManager;
    [SerializeField] GameObject _navigationOrb;
    [SerializeField] Transform _ballStartTransform;
    [SerializeField] SlotManager _leftSlotManager;
    [SerializeField] SlotManager _rightSlotManager;
    [SerializeField] SlotManager _centreSlotManager;
    [SerializeField] float _fadeTime = 0.65f;

    //Private fields
    private GameObject _ball; 
    private bool _navStarted = false;
    /// <summary>
    /// NONE means no override, so LoadSelectedScene goes to the active map scene instead.
    /// </summary>
    PeglinSceneLoader.Scene _selectedScene = PeglinSceneLoader.Scene.NONE;
    PredictionManager _predictionManager;
    /// <summary>
    /// Counts the balls in play. Each orb made here and each extra ball announced by PachinkoBall
    /// adds one, and each destroyed ball removes one.
    /// </summary>
    int _remainingPachinkoBalls = 0;

    /// <summary>
    /// The static events are unhooked in OnDisable, so a disabled or destroyed controller is never
    /// called back.
    /// </summary>
    void OnEnable()
    {
        PachinkoBall.OnAdditionalPachinkoBallCreated += PachinkoBallCreated;
        PachinkoBall.OnPachinkoBallDestroyed += PachinkoBallDestroyed;
        SlotTrigger.onSlotTriggerActivated += HandleSlotTriggerActivated;
    }

    void OnDisable()
    {
        PachinkoBall.OnAdditionalPachinkoBallCreated -= PachinkoBallCreated;
        PachinkoBall.OnPachinkoBallDestroyed -= PachinkoBallDestroyed;
        SlotTrigger.onSlotTriggerActivated -= HandleSlotTriggerActivated;
    }

    public void Initialize()
    {
        CreateOrb(Vector2.zero);
    }
    private void CreateOrb(Vector2 prevAim)
    {
        _ball = Instantiate(_navigationOrb, _ballStartTransform.position, Quaternion.identity);
        // The prediction manager is looked up again for every orb, including respawned ones.
        _predictionManager = FindObjectOfType<PredictionManager>();
        _ball.GetComponent<PachinkoBall>().Init(_relicManager, prevAim, _predictionManager, null);
        // Counting the new orb here means its destroy event brings the total back down to zero.
        _remainingPachinkoBalls += 1;
    }

    public void PrepareForNavigation()
    {
        _ball.GetComponent<PachinkoBall>().Arm();
        _ball.GetComponent<TrajectorySimulation>().enabled = true;
        NavigationStarted();

        // Trouble shoot return early
        if (StaticGameData.currentNode == null || StaticGameData.currentNode.ChildNodes.Length < 1)
        {
            Debug.LogWarning("In Nav with no node data.");
            // With no node data there is nothing to choose from, so it loads straight away. Since
            // _selectedScene is still NONE, that means the active map scene, or the forest map if
            // none is set.
            LoadSelectedScene();
            return;
        }

        // Set up technical slots for node options.
        MapNode leftChild = StaticGameData.currentNode.ChildNodes[0];
        // The first child always drives the left slot.
        _leftSlotManager.gameObject.SetActive(true);
        _leftSlotManager.ConfigureForNavigation(leftChild.activeIcon, MapNode.GetColorForNodeType(leftChild.RoomType));

        // With a single child, both side slots use that child with their icons hidden, and the
        // centre slot shows its icon. For example, children [A] gives left A, right A and centre
        // A.
        bool onlyOneChild = StaticGameData.currentNode.ChildNodes.Length == 1;
        // With two or more children, the right slot uses the node's RightChild rather than a fixed
        // index.
        MapNode rightChild = onlyOneChild ? StaticGameData.currentNode.ChildNodes[0] : StaticGameData.currentNode.RightChild;
        _rightSlotManager.gameObject.SetActive(true);
        _rightSlotManager.ConfigureForNavigation(rightChild.activeIcon, MapNode.GetColorForNodeType(rightChild.RoomType));

        // If only blank node remaining then show central slot for it.
        if (onlyOneChild)
        {
            _leftSlotManager.ToggleNavigationIconVisibility(false);
            _rightSlotManager.ToggleNavigationIconVisibility(false);
            _centreSlotManager.gameObject.SetActive(true);
            _centreSlotManager.ConfigureForIconOnly(rightChild.activeIcon);
        }
    }

    private void PachinkoBallCreated()
    {
        _remainingPachinkoBalls += 1;
    }

    private void PachinkoBallDestroyed(PachinkoBall pachinkoBall)
    {
        _remainingPachinkoBalls -= 1;
        // Every destroyed ball schedules a check, but only the check that finds the count at zero
        // respawns the orb.
        StartCoroutine(WaitAndSpawn(pachinkoBall.aimVector));
    }

    IEnumerator WaitAndSpawn(Vector2 aimVector)
    {
        // Waiting until the end of the frame lets any ball created later in the same frame be
        // counted before the zero check.
        yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
        // Once a slot has been hit the scene is about to change, so no new orb is made.
        if (_navStarted) { yield break; }
        if (_remainingPachinkoBalls > 0) { yield break; }
        NavigationReset();
        // The new orb starts with the destroyed ball's aim vector.
        Vector2 prevAim = aimVector;
        CreateOrb(prevAim);
        _ball.GetComponent<PachinkoBall>().Arm();
        _ball.GetComponent<TrajectorySimulation>().enabled = true;
    }

    private void HandleSlotTriggerActivated(int index)
    {
        // Only the first slot hit counts, so later triggers during the fade are ignored.
        if (_navStarted) { return; }
        _navStarted = true;
        NavigationTriggered?.Invoke();

        // Slots 0 and 1 choose child 0, and any index above 2 chooses the last child (for example,
        // child 1 when there are two). Index 2 leaves chosenNextNodeIndex as it was.
        if (index < 2)
        {
            StaticGameData.chosenNextNodeIndex = 0;
        }
        else if (index > 2)
        {
            // Handle blank slot being triggered 
            StaticGameData.chosenNextNodeIndex = StaticGameData.currentNode.ChildNodes.Length - 1 ;
        }
        // Uses the defaults, so the destination comes from the map scene rather than a fixed
        // scene.
        FadeAndLoad();
    }

    public void FadeAndLoad(PeglinSceneLoader.Scene selectedScene = PeglinSceneLoader.Scene.NONE, float fadeTime = -1)
    {
        _selectedScene = selectedScene;
        // A fade time of zero or less falls back to _fadeTime, so -1 gives 0.65 with the default
        // setting.
        fadeTime = fadeTime > 0 ? fadeTime : _fadeTime;
        // The curtain is found by its tag. Without it, the method logs a warning and returns
        // without loading any scene.
        Image fadeImage = GameObject.FindGameObjectWithTag("Curtain")?.GetComponent<Image>();

        if (fadeImage == null)
        {
            Debug.LogWarning("Nav controller trying to navigate with a missing curtain fade!");
            return;
        }

        fadeImage.enabled = true;
        // Killing any tween already running on the curtain keeps an earlier fade from overlapping
        // this one.
        fadeImage.DOKill();
        // Pausing stays blocked from the start of the fade until LoadSelectedScene clears the
        // block.
        PauseMenu.PauseBlock = true;
        // The scene loads only once the fade to fully opaque finishes.
        fadeImage.DOFade(1, fadeTime).From(0).onComplete += LoadSelectedScene;
    }

    public void LoadSelectedScene()
    {
        PauseMenu.PauseBlock = false;

        // override if scene is set
        if (_selectedScene != PeglinSceneLoader.Scene.NONE)
        {
            // A scene passed to FadeAndLoad takes priority over the map scene.
            PeglinSceneLoader.Instance.LoadScene(_selectedScene);
            return;
        }

        if (StaticGameData.activeMapScene == PeglinSceneLoader.Scene.NONE)
        {
            Debug.LogWarning("No active map set in treasure/scenario room!");
            // Falls back to the forest map when no map scene has been recorded.
            PeglinSceneLoader.Instance.LoadScene(PeglinSceneLoader.Scene.FOREST_MAP);
            return;
        }

        PeglinSceneLoader.Instance.LoadScene(StaticGameData.activeMapScene);
    }
}
