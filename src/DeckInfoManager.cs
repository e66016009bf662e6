/*
 * Animates the plunger tube of upcoming orb previews and the active-orb display, driven by
 * DeckManager and BattleController events subscribed in OnEnable. A deck shuffle drops the
 * plunger, rebuilds one preview per shuffled-deck entry as a vertical stack, then pulls the
 * plunger back up, with the static animating flag set throughout. Each onBallUsed pops the top
 * preview, raises the plunger by its height, then moves and scales that preview into the
 * current-orb slot, destroying the previous current orb; populatingDisplayOrb stays true for that
 * sequence. Attack start and discard scale the current orb to zero and destroy it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using PeglinUI.OrbDisplay;
using UnityEngine;
using UnityEngine.UI;

public class DeckInfoManager : MonoBehaviour
{
    /// <summary>
    /// Counts the current orb too, so at most nine upcoming previews get navigation links.
    /// </summary>
    private const int MAX_UPCOMING_ORBS_ABLE_TO_BE_INSPECTED = 10;
    public static bool available = false;
    public static bool animating = false;
    public static bool populatingDisplayOrb = false;
    
    /// <summary>
    /// Subtracted from BattleController.BALL_DRAW_ANIM_TIME so the plunger rise finishes that much
    /// sooner than the draw time.
    /// </summary>
    private static float BALL_DRAW_ANIM_SHORTCUT = .1f;
    private static float ACTIVE_ORB_DISPLAY_HEIGHT = .85f;
    /// <summary>
    /// Per-orb drop used to pre-shift the plunger graphic down by deck size; e.g. 8 orbs lower it
    /// by 7.
    /// </summary>
    private static float ORB_SPRITE_OFFSET = .875f;

    public delegate void OrbInfoEvent(GameObject ball);
    public static OrbInfoEvent onActiveOrbScaleStarted = (ball) => { };
    
    public delegate void DeckInfoAnim();
    public static DeckInfoAnim onActiveOrbScaleCompleted = () => { };

    public delegate void ShuffleAnim();
    public static ShuffleAnim onShuffleAnimComplete = () => { };

    [SerializeField] private Sprite[] _orbLevelDisplaySprites;

    [Header("References")]
    [SerializeField] private GameObject _displayObjectPrefab;
    [SerializeField] private Transform _topTransform;
    [SerializeField] private Transform _plungerTransform;
    [SerializeField] private Transform _currentOrbDisplayPos;
    [SerializeField] private DeckManager _deckManager;
    [SerializeField] private Canvas _ballInfoCanvas;
    [SerializeField] private Transform _plungerGraphic;
    [SerializeField] private SpriteRenderer _currentOrbLevelRingRenderer;

    public GameObject orbInspectionButtonPrompt;

    [Header("Variables")]
    public float plungeTargetY = -16f;
    public float plungeDropTime = 1.0f;
    public float plungePullTime = .8f;
    public float moveAndScaleActiveOrbTime = .6f;
    public float firedOrbScaleOutTime = .4f;
    public float upcomingDisplayOrbFudgeFactor = .005f;
    
    private ObjectPoolerDict _ballWidgetPool;

    private Transform _plungerParent;
    /// <summary>
    /// The top of the stack is the preview of the next orb to draw; PlungerPlungeComplete pushes in
    /// reverse deck order so shuffledDeck's first entry ends on top.
    /// </summary>
    private Stack<GameObject> _displayOrbs;
    private GameObject _currentOrb;
    private GameObject _nextOrb;
    private Vector3 _startingPlungerGraphicPosition;
    
    public GameObject currentOrb => _currentOrb;

    private void Awake()
    {
        _plungerParent = _plungerTransform.parent;
        _startingPlungerGraphicPosition = _plungerGraphic.localPosition;

        available = true;
    }

    private void Start()
    {
        _displayOrbs = new Stack<GameObject>();
    }

    private void OnEnable()
    {
        // Unity's null check is also true after OnDisable destroyed the pool, so re-enabling
        // builds a fresh one.
        if (_ballWidgetPool == null)
        {
            GameObject poolerObject = new GameObject();
            _ballWidgetPool = poolerObject.AddComponent<ObjectPoolerDict>();
        }
        DeckManager.onBallUsed += DrawNextOrb;
        DeckManager.onDeckShuffled += StartShuffleAnimation;
        BattleController.OnAttackStarted += HandleAttackStarted;
        BattleController.onOrbAttackEnded += UpdatePersistentInfo;
        BattleController.OnOrbDiscarded += HandleOrbDiscarded;
    }

    private void OnDisable()
    {
        if (_ballWidgetPool != null)
            Destroy(_ballWidgetPool.gameObject);
        DeckManager.onBallUsed -= DrawNextOrb;
        DeckManager.onDeckShuffled -= StartShuffleAnimation;
        BattleController.OnAttackStarted -= HandleAttackStarted;
        BattleController.onOrbAttackEnded -= UpdatePersistentInfo;
        BattleController.OnOrbDiscarded -= HandleOrbDiscarded;
    }

    private void StartShuffleAnimation(int deckSize)
    {
        animating = true;
        _plungerParent.DOMoveY(plungeTargetY, plungeDropTime).SetEase(Ease.InOutSine).onComplete += PlungerPlungeComplete;
    }

    private void HandleAttackStarted()
    {
        // A non-negative persist level leaves the current orb on display through the attack.
        if (_currentOrb != null && BattleController.currentBallPersistLevel < 0)
            _currentOrb.transform.DOScale(0, firedOrbScaleOutTime).onComplete += DisableCurrentOrb;
    }

    private void HandleOrbDiscarded()
    {
        if (_currentOrb != null)
        {
            // Kills any scale-out already started by HandleAttackStarted so only this faster one
            // runs DisableCurrentOrb.
            _currentOrb.transform.DOKill();
            _currentOrb.transform.DOScale(0, firedOrbScaleOutTime / 2f).onComplete += DisableCurrentOrb;
        }
    }

    /// <summary>
    /// Runs when the drop tween finishes; old previews are destroyed before the new stack is built
    /// so none are left behind.
    /// </summary>
    private void PlungerPlungeComplete()
    {
        foreach (GameObject orb in _displayOrbs)
        {
            Destroy(orb);
        }
        _displayOrbs.Clear();

        GameObject[] newDisplayOrbs = _deckManager.shuffledDeck.ToArray();
        // Starts at the stack's bottom, e.g. 4 orbs with offset .875 give -3.5, then climbs by
        // each sprite's height.
        float finalPosition = newDisplayOrbs.Length * -ORB_SPRITE_OFFSET;
        _plungerGraphic.localPosition = new Vector3(_startingPlungerGraphicPosition.x, finalPosition + _startingPlungerGraphicPosition.y);
        for (int i = newDisplayOrbs.Length - 1; i >= 0; i--)
        {
            // Each deck index gets a distinct z so overlapping previews keep a fixed depth order.
            GameObject spriteObject = CreatePreviewSprite(newDisplayOrbs[i], i * .01f);
            spriteObject.transform.parent = _plungerParent;

            float height = spriteObject.GetComponent<SpriteRenderer>().bounds.size.y;

            // Centres the sprite half its height above the running bottom edge.
            spriteObject.transform.localPosition = Vector3.up * (finalPosition + upcomingDisplayOrbFudgeFactor + height * .5f);
            finalPosition += height;
            
            _displayOrbs.Push(spriteObject);
        }
        
        // finalPosition now marks the top of the stack, so this raise lines that top up with
        // _topTransform.
        _plungerParent.DOMoveY(_topTransform.position.y - finalPosition, plungePullTime).SetEase(Ease.InOutSine).onComplete += ShuffleAnimComplete;
    }

    private void ShuffleAnimComplete()
    {
        animating = false;
        onShuffleAnimComplete(); 
    }

    private GameObject CreatePreviewSprite(GameObject ballPrefab, float zOffset = 0f)
    {
        GameObject obj = Instantiate(_displayObjectPrefab);
        obj.transform.position -= new Vector3(0f, 0f, zOffset);
        obj.GetComponentInChildren<UpcomingOrbDisplay>().Initialize(ballPrefab, _ballWidgetPool, _ballInfoCanvas);
        return obj;
    }

    private void UpdatePersistentInfo(int persistLevel)
    {
        if (_currentOrb != null)
            _currentOrb.GetComponentInChildren<UpcomingOrbDisplay>().UpdatePersistentOrb(persistLevel);
    }

    private void DrawNextOrb(GameObject ball)
    {
        populatingDisplayOrb = true;
        // Pop throws if the stack is empty, so a shuffle must have filled it before any ball is
        // used.
        _nextOrb = _displayOrbs.Pop();
        var upcomingOrbDisplay = _nextOrb.GetComponentInChildren<UpcomingOrbDisplay>();
        int orbRingIndex = 1;
        if (upcomingOrbDisplay.attack != null)
        {
            // Levels 1 to 3 map to ring sprites 0 to 2; e.g. level 5 clamps to 2, and a missing
            // attack keeps index 1.
            orbRingIndex = Mathf.Clamp(upcomingOrbDisplay.attack.Level-1, 0, 2);
            var assembAttack = upcomingOrbDisplay.attack as Battle.Attacks.AssemballAttack;
            if (assembAttack != null)
                orbRingIndex = Mathf.Clamp(assembAttack.GetAssemballDisplayLevel()-1, 0, 2);
        }
        _currentOrbLevelRingRenderer.sprite = _orbLevelDisplaySprites[orbRingIndex];
        float height = _nextOrb.GetComponent<SpriteRenderer>().bounds.size.y;
        // Raising by the popped sprite's height lifts the next preview into the top slot.
        _plungerParent.DOMoveY(_plungerParent.position.y + height, BattleController.BALL_DRAW_ANIM_TIME - BALL_DRAW_ANIM_SHORTCUT).SetEase(Ease.InOutSine).onComplete += BallDrawFinished;
        upcomingOrbDisplay.mainOrbLevelFrameMask.gameObject.SetActive(true);
        var trans = upcomingOrbDisplay.mainOrbLevelFrameMask.transform;
        // From(Vector3.zero) grows the frame mask from nothing back to its existing scale.
        trans.DOScale(trans.localScale, .35f).From(Vector3.zero);
    }

    private void BallDrawFinished()
    {
        // Skipped when no preview was popped.
        if (_nextOrb != null)
        {
            onActiveOrbScaleStarted(_nextOrb);
            var upcomingOrbDisplay = _nextOrb.GetComponentInChildren<UpcomingOrbDisplay>();
            upcomingOrbDisplay.StartTextCanvasFade(moveAndScaleActiveOrbTime * .5f);
            upcomingOrbDisplay.PreSetActive();
            _nextOrb.transform.DOMove(_currentOrbDisplayPos.transform.position, moveAndScaleActiveOrbTime);
            // Completion of this scale swaps the preview in as the current orb.
            _nextOrb.transform.DOScale(Vector3.one * ACTIVE_ORB_DISPLAY_HEIGHT, moveAndScaleActiveOrbTime).onComplete += EndCurrentOrbScale;
        }
    }

    private void EndCurrentOrbScale()
    {
        if (_currentOrb != null)
        {
            // The old current orb's tweens are killed before destruction so none keep running on a
            // destroyed object.
            _currentOrb.transform.DOKill();
            Destroy(_currentOrb);
            _currentOrb = null;
        }
        _currentOrb = _nextOrb;
        _currentOrb.GetComponentInChildren<UpcomingOrbDisplay>().SetActive();
        _currentOrb.GetComponentInChildren<Animator>().speed = 1f;
        // Listeners fire only after _currentOrb already points at the new orb.
        onActiveOrbScaleCompleted();
        populatingDisplayOrb = false;
    }

    private void DisableCurrentOrb()
    {
        // Freezes the animator and kills tweens before destroying, then clears the reference so
        // later null checks skip it.
        _currentOrb.GetComponentInChildren<Animator>().speed = 0;
        _currentOrb.transform.DOKill();
        Destroy(_currentOrb);
        _currentOrb = null;
    }

    /// <summary>
    /// Links the current orb and up to nine upcoming previews into one chain for explicit
    /// navigation: up or left goes to the previous entry, down or right to the next. Expects
    /// _currentOrb to be set.
    /// </summary>
    public void UpdateUINavigation()
    {
        // Copying a Stack enumerates from the top, so index 0 is the next orb to draw.
        List<GameObject> activeDisplayOrbs = new List<GameObject>(_displayOrbs);
        List<Selectable> orbs = new List<Selectable>();
        orbs.Add(_currentOrb.GetComponentInChildren<Selectable>());
        var upcomingOrbsCountInspectable = Mathf.Min(activeDisplayOrbs.Count, MAX_UPCOMING_ORBS_ABLE_TO_BE_INSPECTED-1);
        for (int i = 0; i < upcomingOrbsCountInspectable; i++)
        {
            orbs.Add(activeDisplayOrbs[i].GetComponentInChildren<Selectable>());
        }

        // With no upcoming previews there is nothing to link.
        if (orbs.Count <= 1)
            return;
        
        Navigation firstNav = new Navigation();
        firstNav.mode = Navigation.Mode.Explicit;
        firstNav.selectOnDown = orbs[1];
        firstNav.selectOnRight = orbs[1];
        orbs[0].navigation = firstNav;
        
        // E.g. current orb plus two previews: orbs[1] links up to orbs[0] and down to orbs[2]; the
        // two ends stay open on their outer side.
        for (int i = 1; i < orbs.Count - 1; i++)
        {
            Navigation nav = new Navigation();
            nav.mode = Navigation.Mode.Explicit;
            nav.selectOnUp = orbs[i - 1];
            nav.selectOnLeft = orbs[i - 1];
            nav.selectOnDown = orbs[i + 1];
            nav.selectOnRight = orbs[i + 1];
            orbs[i].navigation = nav;
        }

        Navigation endNav = new Navigation();
        endNav.mode = Navigation.Mode.Explicit;
        endNav.selectOnUp = orbs[orbs.Count - 2];
        endNav.selectOnLeft = orbs[orbs.Count - 2];
        orbs[orbs.Count - 1].navigation = endNav;
    }
}
