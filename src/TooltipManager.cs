using Battle;
using Battle.Attacks;
using I2.Loc;
using PeglinUI;
using Relics;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

/// <summary>
/// A persistent singleton canvas that owns one shared instance each of the orb, relic and
/// status-effect tooltips. Showing one type reuses that instance.
/// </summary>
[RequireComponent(typeof(Canvas))]
public class TooltipManager : MonoBehaviour
{
    //How long the player must hover over the deck icon with the mouse to trigger tooltip popup
    private const float HOVER_MOUSE_TIME = 0.3f;

    public static readonly Vector2 TOOLTIP_DEFAULT_OFFSET = new Vector2(1f, -0.5f);

    public static TooltipManager Instance => _instance;
    private static TooltipManager _instance = null;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject _tooltipPrefab;

    [SerializeField]
    private GameObject _tooltipRelicPrefab;

    [SerializeField]
    private GameObject _tooltipStatusEffectsPrefab;

    //Used for Echo Chamber
    private LocalizationParamsManager _relicDescParams;

    private Tooltip _tooltipOrb;
    private Tooltip _tooltipRelic;
    private Tooltip _tooltipStatusEffects;

    private Canvas _canvas;
    private RectTransform _canvasRect;

    private bool _mouseControl;
    private Vector3 _offset;
    private Tooltip _currentTooltip;

    private bool _tooltipShowing;
    private float _tooltipTimer;

    private void Awake()
    {
        // A duplicate manager from a reloaded scene destroys itself and skips setup, so the
        // tooltips are never created twice.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            _instance = this;
        }
        DontDestroyOnLoad(gameObject);

        _tooltipOrb = Instantiate(_tooltipPrefab, transform).GetComponent<Tooltip>();
        _tooltipRelic = Instantiate(_tooltipRelicPrefab, this.transform).GetComponent<Tooltip>();
        _tooltipStatusEffects = Instantiate(_tooltipStatusEffectsPrefab, this.transform).GetComponent<Tooltip>();

        // Parameter holder on the relic tooltip. It is filled in on each fire and on deck-size
        // changes, so the descriptions show live numbers.
        _relicDescParams = _tooltipRelic.GetComponentInChildren<LocalizationParamsManager>(includeInactive: true);

        _currentTooltip = _tooltipOrb;

        // Everything starts hidden. The timer and the mouse flag are reset too.
        HideTooltip();

        _canvas = GetComponent<Canvas>();
        // Camera.main may change between scenes, so MoveToPosition sets it again whenever it is
        // null.
        _canvas.worldCamera = Camera.main;
        _canvasRect = _canvas.GetComponent<RectTransform>();

        // Have to update Echo Chamber text on both fire AND relic use because we need fire for targeting, but also relic use after fire for activation
        AttackManager.OnFireComplete += UpdateRelicParamsOnAttack;
        DeckManager.onDeckSizeChanged += UpdateDeckSizeParam;
    }

    private void OnDestroy()
    {
        AttackManager.OnFireComplete -= UpdateRelicParamsOnAttack;
        DeckManager.onDeckSizeChanged -= UpdateDeckSizeParam;
    }

    private void Update()
    {
        //Manages the timer the tooltip uses to determine when it should pop up after the mouse has hover over it
        if (_mouseControl && _tooltipTimer < HOVER_MOUSE_TIME)
        {
            _tooltipTimer += Time.deltaTime;
        }
        else if (_mouseControl && _tooltipTimer >= HOVER_MOUSE_TIME && !_tooltipShowing)
        {
            _currentTooltip.gameObject.SetActive(true);
            _tooltipShowing = true;
        }
    }

    public void ShowTooltipStatusEffect(Battle.StatusEffects.StatusEffectType effect, Vector3 position, Vector3 offset, bool isOnPlayer, bool followMousePos = false)
    {
        _tooltipStatusEffects.Initialize(effect, isOnPlayer);
        SetupTooltip(_tooltipStatusEffects, position, offset, followMousePos);
    }

    public void ShowTooltipRelic(Relic relic, Vector3 position, Vector3 offset, bool followMousePos = false)
    {
        _tooltipRelic.Initialize(relic);
        SetupTooltip(_tooltipRelic, position, offset, followMousePos);
    }

    public void ShowTooltipRelicLocked(Relic relic, Vector3 position, Vector3 offset, bool followMousePos = false)
    {
        _tooltipRelic.InitializeLocked(relic);
        SetupTooltip(_tooltipRelic, position, offset, followMousePos);
    }

    public void ShowTooltipOrb(Attack attack, Vector3 position, Vector3 offset, bool followMousePos = false)
    {
        _tooltipOrb.Initialize(attack);
        SetupTooltip(_tooltipOrb, position, offset, followMousePos);
    }

    public void ShowTooltipOrbLocked(Attack attack, Vector3 position, Vector3 offset, bool followMousePos = false)
    {
        _tooltipOrb.InitializeLocked(attack);
        SetupTooltip(_tooltipOrb, position, offset, followMousePos);
    }

    public void HideTooltip()
    {
        _mouseControl = false;

        if (_tooltipOrb != null)
            _tooltipOrb.gameObject.SetActive(false);

        if (_tooltipRelic != null)
            _tooltipRelic.gameObject.SetActive(false);

        if (_tooltipStatusEffects != null)
            _tooltipStatusEffects.gameObject.SetActive(false);

        _tooltipShowing = false;
        _tooltipTimer = 0f;
    }

    //If mouseControl == true, then the Tooltip popup will be toggled by hover rather than by the button calling Initialize()
    private void SetupTooltip(Tooltip tooltip, Vector3 position, Vector3 offset, bool mouseControl)
    {
        _mouseControl = mouseControl;
        _currentTooltip = tooltip;
        _offset = offset;

        //Don't rely on mouse control and hover, just make it pop up immediately
        if (!mouseControl)
            tooltip.gameObject.SetActive(true);

        MoveToPosition(tooltip, new Vector3(position.x, position.y), offset);
    }

    private void UpdateRelicParamsOnAttack()
    {
        //Update Echo Chamber description
        if (_relicDescParams != null)
        {
            if (BattleController.BattleActive && AttackManager.PreviousAttackDamage > 0)
            {
                // Shows the floored share of the previous attack's damage. For example, 25 damage
                // at a percent of 0.2 gives "(+5)". With no battle or zero damage, the text is
                // cleared.
                _relicDescParams.SetParameterValue("ECHO_CURRENT_DMG",
                    "(+" + Mathf.FloorToInt(Mathf.FloorToInt(AttackManager.PreviousAttackDamage * RelicManager.ECHO_CHAMBER_PERCENT)) + ")");
            }
            else
            {
                _relicDescParams.SetParameterValue("ECHO_CURRENT_DMG", "");
            }
        }
    }

    private void UpdateDeckSizeParam()
    {
        if (_relicDescParams != null)
        {
            _relicDescParams.SetParameterValue("DECK_SIZE_HEAL_TOTAL", RelicManager.GetDeckSizeHealValue().ToString());
        }
    }

    //Keeps the tooltip within the bounds of the screen
    private void MoveToPosition(Tooltip tooltip, Vector3 targetPos, Vector3 offset)
    {
        if (_canvas.worldCamera == null)
            _canvas.worldCamera = Camera.main;

        tooltip.transform.position = new Vector2(targetPos.x, targetPos.y) + new Vector2(offset.x, offset.y);

        //Move up if we're going to be off the bottom of the screen
        if (_canvasRect.rect.height - Mathf.Abs(tooltip.position.y) - tooltip.height < 2f)
        {
            float adjustedHeight = Mathf.Max(Mathf.Min(tooltip.position.y + tooltip.height - offset.y, -2f), -258f);
            tooltip.position = new Vector3(tooltip.position.x, adjustedHeight);
        }

        //Move to the left if we're going to be off the right side of the screen
        if (_canvasRect.rect.width - Mathf.Abs(tooltip.position.x) - tooltip.width < 0)
        {
            tooltip.position = new Vector3(tooltip.position.x - tooltip.width - offset.x * 2, tooltip.position.y);
        }
    }
}
