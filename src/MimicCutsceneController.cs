/*
 * Stages a battle to look like a chest. MakeBattleLookLikeChest sets the camera and player
 * framing, and the first submit or cancel press decides what follows. Submit calls the mimic's
 * OpenMimic, and the controller reacts to the static OnMimicOpened event with a coroutine: it
 * switches to the act's battle music, pans and zooms the camera out, slides the board covers down
 * and then clears BattleController.preBattlePause. Cancel skips the fight: it hides the chest and
 * deck UI, pans out, fades the cover and triggers victory without rewards. _choiceMade lets only
 * one of these two paths run.
 */
using System.Collections;
using System.Collections.Generic;
using Battle;
using Battle.Enemies;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Map;
using Peglin;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class MimicCutsceneController : MonoBehaviour
{
    [SerializeField] public BattleController battleController;
    [SerializeField] public GameObject peglin;
    [SerializeField] public GameObject playerStatusEffectIcons;
    [SerializeField] public Canvas playerStatusEffectsCanvas;
    [SerializeField] public GameObject mimicTimeline;
    [SerializeField] public Image mimicPegBoardCover;
    [SerializeField] public Image mimicPegBoardCoverLeft;
    [SerializeField] public Image mimicPegBoardCoverRight;
    [SerializeField] public GameObject mimicScenarioHealthbar;
    [SerializeField] public List<AudioClip> battleMusicByAct;
    [SerializeField] public GameObject minicSkipButton;
    
    private Player _player;
    private bool _choiceMade;
    private bool _buttonPressed;
    private MimicEnemy _mimic;

    private void Awake()
    {
        // Rewired player 0 supplies the UISubmit and UICancel buttons read in Update.
        _player = ReInput.players.GetPlayer(0);
    }

    private void Start()
    {
        // Both the open path and the skip path use _mimic, so a MimicEnemy must be in the scene by
        // Start.
        _mimic = FindObjectOfType<MimicEnemy>();
    }

    private void OnEnable()
    {
        MimicEnemy.OnMimicOpened += OnMimicOpened;
    }

    private void OnDisable()
    {
        MimicEnemy.OnMimicOpened -= OnMimicOpened;
    }

    public void MakeBattleLookLikeChest()
    {
        Camera.main.transform.position = new Vector3(0, 6, -10f);
        Camera.main.orthographicSize = 9f;
        Camera.main.backgroundColor = new Color(0.03773582f, 0.03773582f, 0.03773582f);
        peglin.transform.position = new Vector3(-10.4375f, 5.99f, 0.4401802f);
        playerStatusEffectsCanvas.enabled = false;
    }

    private void OnMimicOpened()
    {
        // The open animation is ignored once a skip or an earlier opening has already been chosen.
        if (_choiceMade)
        {
            return;
        }

        _choiceMade = true;
        StartCoroutine(OnMimicOpenedAnimation());
    }

    public void OnMimicSkipped()
    {
        if (_choiceMade)
        {
            return;
        }

        _choiceMade = true;
        _mimic.skipped = true;
        _mimic.chestUI.SetActive(false);
        FindObjectOfType<DeckInfoManager>().gameObject.SetActive(false);

        float animTime = 2f;

        DOTween.To(() => Camera.main.orthographicSize, x => Camera.main.orthographicSize = x, 10f, animTime);
        Camera.main.transform.DOMove(new Vector3(-2f, 1.25f, -10f), animTime);
        mimicPegBoardCover.GetComponent<Image>().DOFade(0f, animTime).From(1).onComplete += DisableCurtain;
        // Set to the point the camera tweens to, the same value the opening path uses.
        Camera.main.transform.GetComponent<ScreenShaker>().initialCameraPos = new Vector3(-2f, 1.25f, -10f);

        playerStatusEffectsCanvas.enabled = true;
        // Shifts the status icons up by 0.6 units; _choiceMade keeps this from happening more than
        // once.
        playerStatusEffectIcons.transform.position += new Vector3(0, 0.6f, 0);

        battleController.TriggerVictoryWithNoRewards();
    }

    private void DisableCurtain()
    {
        mimicPegBoardCover.enabled = false;
    }

    private void Update()
    {
        // Only the first submit or cancel press is acted on; later presses are ignored for the
        // rest of this component's life.
        if (_buttonPressed)
        {
            return;
        }

        if (_player.GetButtonDown("UISubmit"))
        {
            _buttonPressed = true;
            _mimic.OpenMimic();
        }
        else if (_player.GetButtonDown("UICancel"))
        {
            _buttonPressed = true;
            OnMimicSkipped();
        }
    }

    //Same input from mimic button opening animation but as a coroutine
    private IEnumerator OnMimicOpenedAnimation()
    {
        float animTime = 3.5f;
        // Act is 1-based here: act 1 picks the first clip, so the list needs an entry for every
        // act.
        BGMController.instance.SetBattleAudio(battleMusicByAct[MapController.instance.Act - 1]);
        mimicScenarioHealthbar.SetActive(false);

        Camera.main.transform.DOMove(new Vector3(-2f, 1.25f, -10f), animTime).SetEase(Ease.OutSine);
        DOTween.To(() => Camera.main.orthographicSize, x => Camera.main.orthographicSize = x, 10f, animTime);
        DOTween.To(() => Camera.main.backgroundColor, x => Camera.main.backgroundColor = x, new Color(0.1037736f, 0.1037736f, 0.1037736f, 0f), animTime);
        mimicPegBoardCover.transform.DOMoveY(-20.43f, animTime).SetEase(Ease.OutSine);
        mimicPegBoardCoverLeft.transform.DOMoveY(-20.43f, animTime).SetEase(Ease.OutSine);
        mimicPegBoardCoverRight.transform.DOMoveY(-20.43f, animTime).SetEase(Ease.OutSine);
        Camera.main.transform.GetComponent<ScreenShaker>().initialCameraPos = new Vector3(-2f, 1.25f, -10f);
        
        // The emote lasts 4.5 seconds, one second longer than the 3.5 second pan.
        peglin.GetComponent<Emoter>().ShowEmote(Emoter.Emote.EXCLAMATION, animTime + 1);
        
        // Waits out the full tween time so that the battle unpauses only after the covers have
        // moved away.
        yield return new WaitForSeconds(animTime);
        
        playerStatusEffectsCanvas.enabled = true;
        mimicTimeline.SetActive(false);
        BattleController.preBattlePause = false;
    }
}
