/*
 * Previews a shot's path by running it in a second scene with its own 2D physics. Copies of the
 * peg layout and pegboard are placed there, and a dummy copy of the ball is stepped one fixed step
 * at a time to fill a LineRenderer with points. Start must create the prediction scene first.
 * Initialize stores the sources, CopyAllPegs (also reachable through the static
 * RequestSimulationPegboardUpdate action) rebuilds the copied layout, InitializePachinko creates
 * the dummy ball, and Predict then runs each line. Dictionaries pair each original peg with its
 * copy so every simulated step mirrors the live board's moving, layer-changing and type-changing
 * pegs. Bounce and destroyed markers come from object pools driven by events on the dummy ball.
 */
using Relics;
using System;
using System.Collections.Generic;
using Battle.PegBehaviour;
using Battle.Pachinko.Obstacles;
using PeglinUtils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(LineRenderer))]
public class PredictionManager : MonoBehaviour
{
    /// <summary>
    /// Each iteration is one fixedDeltaTime physics step and one line point. Initialize doubles
    /// this when LONGER_AIMER is active, for example 35 to 70.
    /// </summary>
    [SerializeField] private int _baseMaxIterations = 35;
    /// <summary>
    /// Added to the marker's local x scale in CreateBounceIndicator to set how far the marker is
    /// moved from the contact point toward the orb.
    /// </summary>
    [SerializeField] private float _additionalBounceOffset = 0.15f;
    /// <summary>
    /// Set only in Initialize; before that it is zero, so Predict would size the line to zero
    /// points and simulate nothing.
    /// </summary>
    private int _maxIterations;

    /// <summary>
    /// Each entry is the root of one whole copied layout in the prediction scene; KillAllPegs
    /// destroys and clears them.
    /// </summary>
    private readonly List<GameObject> _dummyPegs = new List<GameObject>();
    /// <summary>
    /// Extra lines that Predict simulates after the main line; InitializePachinko destroys their
    /// renderers and empties this list.
    /// </summary>
    private readonly List<StaticPredictionLineData> _staticPredictionLinesData = new List<StaticPredictionLineData>();

    [SerializeField]
    private GameObject BounceIndicatorPrefab;
    [SerializeField]
    private GameObject DestroyedIndicatorPrefab;
    /// <summary>
    /// Holds every pooled marker ever shown, without duplicates, so Predict and
    /// SetLineRendererStatus can hide them all at once.
    /// </summary>
    private readonly List<GameObject> _bounceIndicatorList = new List<GameObject>();
    private readonly List<GameObject> _destroyedIndicatorList = new List<GameObject>();

    [SerializeField]
    private GameObject StaticLineRendererPrefab;
    /// <summary>
    /// Root copied by CopyAllPegs; it must be set by Initialize before any rebuild is requested.
    /// </summary>
    private GameObject _pegLayout;
    /// <summary>
    /// The simulated ball living in the prediction scene; InitializePachinko replaces it.
    /// </summary>
    private GameObject _dummy;
    private LineRenderer _lineRenderer;
    private Scene _currentScene;
    private Scene _predictionScene;
    private PhysicsScene2D _currentPhysicsScene;
    private PhysicsScene2D _predictionPhysicsScene;

    //different pegboard needed as pegs may be destroyed after a bounce that they where never destroyed on
    private GameObject _pegBoard;
    /// <summary>
    /// Built at most once, because CreateFakePegboard returns early while this is set.
    /// </summary>
    private GameObject _fakePegboard;

    /// <summary>
    /// Written to the dummy's MaxBounceCount: 2 with LONGER_AIMER, otherwise 1.
    /// </summary>
    private int _bounceCount = 1;
    /// <summary>
    /// Static so other code can request a rebuild without a reference; this manager listens only
    /// while enabled.
    /// </summary>
    public static Action RequestSimulationPegboardUpdate;

    //use this structure only for Peg parametrized animations
    private readonly Dictionary<IDummiableMovingPeg, IDummiableMovingPeg> _movingPegs = new Dictionary<IDummiableMovingPeg, IDummiableMovingPeg>(); //<Original Obj, Dummy Obj>
    private readonly Dictionary<IDummiableCollisionTogglePeg, IDummiableCollisionTogglePeg> _collisionTogglePegs = new Dictionary<IDummiableCollisionTogglePeg, IDummiableCollisionTogglePeg>(); //<Original Obj, Dummy Obj>
    private readonly Dictionary<IDummiableLayerChanger, IDummiableLayerChanger> _layerChangers = new Dictionary<IDummiableLayerChanger, IDummiableLayerChanger>(); //<Original Obj, Dummy Obj>
    private readonly Dictionary<IDummiablePegTypeChanger, IDummiablePegTypeChanger> _pegTypeChangers = new Dictionary<IDummiablePegTypeChanger, IDummiablePegTypeChanger>(); //<Original Obj, Dummy Obj>
    /// <summary>
    /// Filled from the copied layout in CopyChildren, stepped on every simulated iteration, and
    /// disabled in PlayerFired.
    /// </summary>
    private readonly List<IUpdateableBySimulation> _updateableSceneObjs = new List<IUpdateableBySimulation>();
    private ObjectPool _bounceIndicatorObjectPool;
    private ObjectPool _destroyedIndicatorObjectPool;
    private Material _scrollingMaterial;
    private Material _staticScrollingMaterial;
    private RelicManager _relicManager;
    /// <summary>
    /// Identifies the static line made in InitializePachinko for AIM_LIMITER_MULTIBALL; Predict
    /// fires that line with the main force reversed.
    /// </summary>
    private Guid _oppositeMultiballPredictionLineDataId;
    /// <summary>
    /// When true, InitializePachinko adds no opposite multiball line.
    /// </summary>
    private bool _navigationOrb;

    private void Start()
    {
        // In Script mode Unity stops stepping 2D physics on its own, so FixedUpdate steps the main
        // scene and Predict steps the prediction scene; neither advances the other.
        Physics2D.simulationMode = SimulationMode2D.Script;

        _currentScene = SceneManager.GetActiveScene();
        _currentPhysicsScene = _currentScene.GetPhysicsScene2D();

        // LocalPhysicsMode.Physics2D gives the new scene its own PhysicsScene2D, so copied
        // colliders touch only each other and never the live board.
        var parameters = new CreateSceneParameters(LocalPhysicsMode.Physics2D);
        _predictionScene = SceneManager.CreateScene("Prediction", parameters);
        _predictionPhysicsScene = _predictionScene.GetPhysicsScene2D();

        _lineRenderer = GetComponent<LineRenderer>();

        // Initialize can run before Start, when the prediction scene is not yet valid and
        // CreateFakePegboard returns early; the copy is attempted again here.
        if (_pegBoard != null)
            CreateFakePegboard();

        if (_bounceIndicatorObjectPool == null)
        {
            _bounceIndicatorObjectPool = gameObject.AddComponent<ObjectPool>();
            // Ten markers are made up front by the pool.
            _bounceIndicatorObjectPool.CreatePool(10, BounceIndicatorPrefab);
        }

        // The destroyed-indicator pool is optional; CreateDestroyedIndicator shows no marker
        // when it is absent.
        if (_destroyedIndicatorObjectPool == null && DestroyedIndicatorPrefab != null)
        {
            _destroyedIndicatorObjectPool = gameObject.AddComponent<ObjectPool>();
            _destroyedIndicatorObjectPool.CreatePool(10, DestroyedIndicatorPrefab);
        }
        // Reading Renderer.material yields this renderer's own material instance, so the scrolling
        // offset in Update changes only this line.
        _scrollingMaterial = _lineRenderer.material;
    }

    private void OnEnable()
    {
        // The OnEnable/OnDisable pairing keeps a disabled or destroyed manager from being called
        // by the static action.
        RequestSimulationPegboardUpdate += CopyAllPegs;
    }

    private void OnDisable()
    {
        RequestSimulationPegboardUpdate -= CopyAllPegs;
    }

    /// <summary>
    /// Set the pegs to be simulated!!!
    /// </summary>
    /// <param name="pegLayout"> The set of pegs to run the simulation on </param>
    public void Initialize(GameObject pegLayout, GameObject pegboard, RelicManager relicManager, bool navigation)
    {
        _pegLayout = pegLayout;
        _pegBoard = pegboard;

        // Succeeds only if Start already made the prediction scene; otherwise Start retries the
        // copy.
        CreateFakePegboard();
        _relicManager = relicManager;

        _navigationOrb = navigation;

        if (Application.isEditor)
        {
            // In the editor the relic is used here, before the two checks below read it.
            _relicManager.AttemptUseRelic(RelicEffect.LONGER_AIMER);
        }

        _maxIterations = relicManager.RelicEffectActive(RelicEffect.LONGER_AIMER) ? _baseMaxIterations * 2 : _baseMaxIterations;
        // LONGER_AIMER raises both the point count and the bounce limit, so a longer line can
        // follow a second bounce.
        _bounceCount = relicManager.RelicEffectActive(RelicEffect.LONGER_AIMER) ? 2 : 1;
    }

    public void SetNavigation(bool navigation)
    {
        _navigationOrb = navigation;
    }

    private void Update()
    {

        if (_lineRenderer.enabled && _scrollingMaterial != null)
        {
            // Mathf.Repeat wraps time into 0 to 1, so the texture scrolls one full repeat per
            // second; at Time.time 3.25 the offset is (-0.25, -0.25).
            _scrollingMaterial.mainTextureOffset = -(Vector2.one * (Mathf.Repeat(Time.time, 1)));
        }
        if (_staticScrollingMaterial != null)
        {
            // Only the most recently added static line's material is tracked, since
            // AddStaticPredictionLine overwrites this field.
            _staticScrollingMaterial.mainTextureOffset = -(Vector2.one * (Mathf.Repeat(Time.time, 1)));
        }
    }

    private void FixedUpdate()
    {
        if (_currentPhysicsScene.IsValid())
        {
            // Steps the live scene, which Script mode leaves unstepped.
            _currentPhysicsScene.Simulate(Time.fixedDeltaTime);
        }
    }

    public void CopyAllPegs()
    {
        // Old copies are destroyed first so two copied layouts never coexist in the prediction
        // scene.
        KillAllPegs();
        CopyChildren(_pegLayout.transform);
    }

    private void CopyChildren(Transform trans)
    {
        // Cleared here rather than in KillAllPegs, so it is rebuilt on every copy.
        _pegTypeChangers.Clear();
        List<IDummiablePegTypeChanger> parentList = SceneUtils.Find<IDummiablePegTypeChanger>();
        foreach (var peg in parentList)
        {
            // Ids are generated on the originals before the copy is made below; each copy is then
            // paired with the original whose GetId matches.
            peg.GenerateId();
        }
        List<IDummiableMovingPeg> parentMovingPegList = SceneUtils.Find<IDummiableMovingPeg>();
        SceneUtils.Find<IDummiableCollisionTogglePeg>();
        List<IDummiableLayerChanger> parentLayerChangerTogglePegList = SceneUtils.Find<IDummiableLayerChanger>();
        // Instantiate places the copy in the active scene; it moves to the prediction scene only
        // further down.
        var copy = Instantiate(trans.gameObject, trans.position, trans.rotation);
        // Collected now but flagged as dummies only after the peg-type pairing, as the comment
        // below requires.
        NonDummyPegboardBehaviour[] pegboardBehavoiurs = copy.GetComponentsInChildren<NonDummyPegboardBehaviour>();
        var longPegList = SceneUtils.Find<LongPeg>();

        // Pairs each copy with its original by a linear search over the originals.
        foreach (var dummyPeg in copy.GetComponentsInChildren<IDummiablePegTypeChanger>())
        {
            IDummiablePegTypeChanger parent = null;
            foreach (var ogPeg in parentList)
            {
                if (ogPeg.GetId() == dummyPeg.GetId())
                {
                    parent = ogPeg;
                    break;
                }
            }
            // An unmatched copy is skipped with a warning, so it keeps its non-dummy status and is
            // never synced.
            if (parent == null)
            {
                Debug.LogWarning("Did not find parent long peg in original set");
                continue;
            }
            //Setting Dictated Object
            if (!_pegTypeChangers.ContainsKey(parent))
            {
                dummyPeg.SetDummyStatus(true);
                _pegTypeChangers.Add(parent, dummyPeg);
            }
        }

        // this must occur after assignment of dummies
        foreach (var pegboardBehaviour in pegboardBehavoiurs)
        {
            pegboardBehaviour.isDummy = true;
        }

        //Moving Pegs
        foreach (var dummyMovingPeg in copy.GetComponentsInChildren<IDummiableMovingPeg>())
        {
            IDummiableMovingPeg parent = null;
            foreach (var ogDummiedMovingPeg in parentMovingPegList)
            {
                if (ogDummiedMovingPeg.GetId() == dummyMovingPeg.GetId())
                {
                    parent = ogDummiedMovingPeg;
                    break;
                }
            }
            if (parent == null)
            {
                Debug.LogWarning("Did not find parent game object for parametrized animation");
                continue;

            }
            //Setting Dictated Object
            if (!_movingPegs.ContainsKey(parent))
            {
                dummyMovingPeg.SetDummyStatus(true);

                _movingPegs.Add(parent, dummyMovingPeg);
            }
        }

        foreach (var dummyLayerChanger in copy.GetComponentsInChildren<IDummiableLayerChanger>())
        {
            IDummiableLayerChanger parent = null;
            foreach (var ogLayerChanger in parentLayerChangerTogglePegList)
            {
                if (ogLayerChanger.GetId() == dummyLayerChanger.GetId())
                {
                    parent = ogLayerChanger;
                    break;
                }
            }
            if (parent == null)
            {
                Debug.LogWarning("Did not find parent game object for parametrized animation - Collision Toggles");
                continue;

            }
            //Setting Dictated Object
            if (!_layerChangers.ContainsKey(parent))
            {
                dummyLayerChanger.SetDummyStatus(true);
                _layerChangers.Add(parent, dummyLayerChanger);
            }
        }

        // Each copied LongPeg is handed to every original with the same id; there is no break, so
        // several matches each call Initialize.
        foreach (var dummyLongPeg in copy.GetComponentsInChildren<LongPeg>())
        {
            foreach (var parent in longPegList)
            {
                if (parent.id == dummyLongPeg.id)
                {
                    dummyLongPeg.Initialize(parent);
                }
            }
        }

        _updateableSceneObjs.Clear();

        // Every simulation-updated component in the copy is marked as a dummy before being
        // registered for stepping.
        foreach (var updateableObject in copy.GetComponentsInChildren<IUpdateableBySimulation>())
        {
            updateableObject.SetDummy(true);
        }

        _updateableSceneObjs.AddRange(copy.GetComponentsInChildren<IUpdateableBySimulation>());



        // Only after this move do the copy's colliders belong to the prediction physics scene.
        SceneManager.MoveGameObjectToScene(copy, _predictionScene);
        foreach (var rend in copy.GetComponentsInChildren<Renderer>(true))
        {
            // SpriteShapeRenderers are only disabled while every other renderer is destroyed;
            // DOKill first stops DOTween tweens on the renderer so none act on a removed
            // component.
            switch (rend)
            {
                case SpriteShapeRenderer:
                    rend.DOKill();
                    rend.enabled = false;
                    break;
                default:
                    rend.DOKill();
                    Destroy(rend);
                    break;
            }
        }

        foreach (var disableFromPrediction in copy.GetComponentsInChildren<DisableFromPrediction>(true))
        {
            // Objects marked DisableFromPrediction are removed entirely, colliders included.
            Destroy(disableFromPrediction.gameObject);
        }

        foreach(var graphic in copy.GetComponentsInChildren<Graphic>(true))
        {
            // UI Graphic components are stripped so the copy draws nothing.
            Destroy(graphic);
        }

        // remove coins from pegs in predictions.
        foreach (var peg in copy.GetComponentsInChildren<Peg>())
        {
            // Only the copies lose their coin override; the live pegs keep theirs.
            if (peg.numCoinOverride > 0)
            {
                peg.numCoinOverride = 0;
            }
        }

        _dummyPegs.Add(copy);
    }

    /// <summary>
    /// Walks up the original's ancestors and multiplies the copy's x and y scale by each one. With
    /// a copy scale of 1, a parent of 2 and a grandparent of 3, the result is 6.
    /// </summary>
    private void ApplyParentTransformationsRecursively(Transform copy, Transform original)
    {
        if (original.parent == null)
        {
            return;
        }

        copy.localScale = new Vector3(original.parent.localScale.x * copy.localScale.x,
            original.parent.localScale.y * copy.localScale.y);

        ApplyParentTransformationsRecursively(copy, original.parent);
    }

    /// <summary>
    /// Caches the dummy ball's components and its starting physics values so Predict can restore
    /// them after each simulated line.
    /// </summary>
    private class CurrentPachinkoInfo
    {
        public PachinkoBall pachinko;
        public Rigidbody2D rigidbody;
        public PierceBehavior pierce;
        public IUpdateableBySimulation[] updateableBySimulation;
        public float originalMass;
        public float originalDrag;
        public float originalGravityScale;

        public void SetPachinkoInfo(PachinkoBall p)
        {
            pachinko = p;
            rigidbody = p.GetComponent<Rigidbody2D>();
            pierce = p.GetComponent<PierceBehavior>();
            updateableBySimulation = p.GetComponentsInChildren<IUpdateableBySimulation>();
            originalMass = rigidbody.mass;
            // Gravity is taken from the ball's GravityScale property rather than from the
            // rigidbody, matching how InitializePachinko sets it.
            originalGravityScale = pachinko.GravityScale;
            originalDrag = rigidbody.drag;
        }

        /// <summary>
        /// Shares the other info's references but re-reads mass and drag from the rigidbody at the
        /// time of this call.
        /// </summary>
        public void SetPachinkoInfo(CurrentPachinkoInfo info)
        {
            pachinko = info.pachinko;
            rigidbody = info.rigidbody;
            pierce = info.pierce;
            updateableBySimulation = info.updateableBySimulation;
            originalMass = rigidbody.mass;
            originalGravityScale = info.originalGravityScale;
            originalDrag = rigidbody.drag;
        }
        /// <summary>
        /// Predict calls this after each line so changes made during one simulated shot do not
        /// carry into the next.
        /// </summary>
        public void ResetPhysicsAttributes()
        {
            rigidbody.mass = originalMass;
            rigidbody.gravityScale = originalGravityScale;
            rigidbody.drag = originalDrag;
        }
    }

    private CurrentPachinkoInfo currentPachinkoInfo = new CurrentPachinkoInfo();

    /// <summary>
    /// The guid is assigned once in the constructor, and struct copies keep it, so Predict can pick
    /// out the opposite multiball line by comparing guids.
    /// </summary>
    public struct StaticPredictionLineData
    {
        public LineRenderer lineRenderer;
        public GameObject orb;
        public Vector3 startingPosition;
        public Vector3 firingForce;
        public Guid guid;

        public StaticPredictionLineData(LineRenderer lineRenderer, GameObject orb, Vector3 startingPosition, Vector3 firingForce)
        {
            guid = Guid.NewGuid();
            this.lineRenderer = lineRenderer;
            this.orb = orb;
            this.startingPosition = startingPosition;
            this.firingForce = firingForce;
        }
    }

    /// <summary>
    /// Does nothing when the copy already exists, when the prediction scene is not valid yet, or
    /// when no pegboard is set.
    /// </summary>
    public void CreateFakePegboard()
    {
        if (_fakePegboard != null)
            return;
        if (!_predictionScene.IsValid())
            return;

        if (_pegBoard == null)
        {
            if (SceneManager.GetActiveScene().name != "MainMenu")
                Debug.LogWarning("AimSim Could not be created, pegboard is null!");
            return;
        }
        _fakePegboard = Instantiate(_pegBoard.gameObject, _pegBoard.transform.position, _pegBoard.transform.rotation);
        // Iterating a Transform visits only direct children, so deeper renderers stay enabled.
        foreach (Transform child in _fakePegboard.transform)
        {
            var rend = child.GetComponent<Renderer>();
            if (rend)
            {
                rend.enabled = false;
            }
        }
        SceneManager.MoveGameObjectToScene(_fakePegboard, _predictionScene);
    }

    /// <summary>
    /// _pegTypeChangers and _updateableSceneObjs are left alone here; CopyChildren clears them on
    /// the next rebuild.
    /// </summary>
    public void KillAllPegs()
    {
        foreach (var peg in _dummyPegs)
        {
            Destroy(peg);
        }

        _dummyPegs.Clear();
        _movingPegs.Clear();
        _collisionTogglePegs.Clear();
        _layerChangers.Clear();
    }

    public StaticPredictionLineData AddStaticPredictionLine(GameObject orb, Vector3 firingPosition, Vector3 force)
    {
        // Each call creates a new line object; its material becomes the one scrolled by Update.
        var lr = Instantiate(StaticLineRendererPrefab).GetComponent<LineRenderer>();
        _staticScrollingMaterial = lr.material;

        var data = new StaticPredictionLineData(lr, orb, firingPosition, force);

        _staticPredictionLinesData.Add(data);

        return data;
    }

    /// <summary>
    /// Must run before Predict, which uses _dummy and currentPachinkoInfo without checking them.
    /// </summary>
    public void InitializePachinko(GameObject subject, Vector3 position)
    {
        Destroy(_dummy);

        // Static lines belong to the previous dummy, so they are destroyed along with it.
        foreach (var predictionLineData in _staticPredictionLinesData)
        {
            Destroy(predictionLineData.lineRenderer.gameObject);
        }

        _staticPredictionLinesData.Clear();
        _dummy = Instantiate(subject);

        SceneManager.MoveGameObjectToScene(_dummy, _predictionScene);

        currentPachinkoInfo.SetPachinkoInfo(_dummy.GetComponent<PachinkoBall>());
        currentPachinkoInfo.pachinko.InitializeMembers();
        currentPachinkoInfo.pachinko.MaxBounceCount = _bounceCount;
        currentPachinkoInfo.pachinko.IsDummy = true;
        // Handlers are attached to the new dummy instance, so markers appear only for its
        // simulated bounces and destructions.
        currentPachinkoInfo.pachinko.OnPachinkoBallDummyBounce += CreateBounceIndicator;
        currentPachinkoInfo.pachinko.OnPachinkoBallDummyDestroyed += CreateDestroyedIndicator;
        currentPachinkoInfo.pachinko.SetRelicManager(_relicManager);
        // The dummy is never drawn; only the line and markers show its path.
        currentPachinkoInfo.pachinko.GetComponentInChildren<SpriteRenderer>().enabled = false;
        currentPachinkoInfo.rigidbody.simulated = true;
        currentPachinkoInfo.rigidbody.gravityScale = currentPachinkoInfo.pachinko.GravityScale;

        if(_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER_MULTIBALL) && !_navigationOrb)
        {
            // The zero force is never used, because Predict substitutes the reversed main force
            // for this line.
            _oppositeMultiballPredictionLineDataId = AddStaticPredictionLine(_dummy, position, Vector3.zero).guid;
        }
    }

    /// <summary>
    /// Pass -1 simulates the main line from currentPosition with force, then each static line runs
    /// in turn; every pass places the dummy, pushes it, steps physics, records points, pads the
    /// rest, and resets the dummy.
    /// </summary>
    public void Predict(GameObject subject, Vector3 currentPosition, Vector3 force)
    {
        if ((!_currentPhysicsScene.IsValid()) || (!_predictionPhysicsScene.IsValid()))
        {
            return;
        }

        // Markers from the previous call are hidden; the dummy's events reactivate the ones this
        // run produces.
        foreach (var bounce in _bounceIndicatorList)
        {
            bounce.SetActive(false);
        }

        foreach (var destroyed in _destroyedIndicatorList)
        {
            destroyed.SetActive(false);
        }

        for (int lineRenderIndex = -1; lineRenderIndex < _staticPredictionLinesData.Count; lineRenderIndex++)
        {
            LineRenderer currentLineRender = _lineRenderer;
            var startingPosition = currentPosition;
            var firingForce = force;
            if (lineRenderIndex != -1)
            {
                currentLineRender = _staticPredictionLinesData[lineRenderIndex].lineRenderer;
                startingPosition = _staticPredictionLinesData[lineRenderIndex].startingPosition;
                if (_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER_MULTIBALL) &&
                        _oppositeMultiballPredictionLineDataId == _staticPredictionLinesData[lineRenderIndex].guid)
                {
                    // For example a force of (3, 5) fires this line with (-3, -5).
                    firingForce = force * -1;
                }
                else
                {
                    firingForce = _staticPredictionLinesData[lineRenderIndex].firingForce;
                }
            }

            _dummy.transform.position = startingPosition;

            currentPachinkoInfo.pachinko.fixedShotTime = 0;
            // The force is applied during the first Simulate call below; velocity is zeroed after
            // each pass so forces do not build up across lines.
            currentPachinkoInfo.rigidbody.AddForce(firingForce);

            currentPachinkoInfo.pachinko.ResetBounces();
            // Every slot is filled, either by simulation or by the padding afterwards, so no stale
            // points remain.
            currentLineRender.positionCount = _maxIterations;
            var correctIterations = 0;



            // Each copy takes its original's current peg type before stepping begins.
            foreach (var dummiablePegTypeChanger in _pegTypeChangers.Keys)
            {
                _pegTypeChangers[dummiablePegTypeChanger].SetPegType(dummiablePegTypeChanger.GetPegType());
            }

            // The loop stops early once the dummy ball sets HasDummyCollided.
            for (var iteration = 0; iteration < _maxIterations && !currentPachinkoInfo.pachinko.HasDummyCollided; iteration++)
            {
                _predictionPhysicsScene.Simulate(Time.fixedDeltaTime);

                // Tracks simulated time since the shot started, reset to zero above for each line.
                currentPachinkoInfo.pachinko.fixedShotTime += Time.fixedDeltaTime;

                foreach (var updateableObject in currentPachinkoInfo.updateableBySimulation)
                {
                    updateableObject.DoUpdate(_predictionPhysicsScene);
                }
                foreach (var updateableObject in _updateableSceneObjs)
                {
                    updateableObject.DoUpdate(_predictionPhysicsScene);
                }

                // After each step the copies take the live originals' current position, scale and
                // layer, which do not advance with the simulation.
                UpdatePredictionPegs();

                if (!currentPachinkoInfo.pachinko.HasDummyCollided)
                {
                    // The z value of -1 is fixed for every point; the step in which a collision
                    // happens writes no point.
                    currentLineRender.SetPosition(iteration, new Vector3(_dummy.transform.position.x, _dummy.transform.position.y, -1f));
                }

                correctIterations = iteration;
            }

            // Pads from the unwritten slot onward with the last written point. With 35 slots and a
            // collision at iteration 10, slots 10 to 34 copy slot 9.
            if ((currentPachinkoInfo.pachinko.HasDummyCollided) && (correctIterations > 0))
            {
                for (var iteration = correctIterations; iteration < _maxIterations; iteration++)
                {
                    var linePosition = currentLineRender.GetPosition(iteration - 1);

                    currentLineRender.SetPosition(iteration, linePosition);
                }
            }
            else if (currentPachinkoInfo.pachinko.HasDummyCollided && correctIterations == 0)
            {
                for (var iteration = correctIterations; iteration < _maxIterations; iteration++)
                {
                    currentLineRender.SetPosition(iteration, startingPosition);
                }
            }

            // Unity's null check is also true for a destroyed object; the reset below is then
            // skipped.
            if (_dummy == null)
            {
                continue;
            }

            _dummy.transform.position = startingPosition;
            currentPachinkoInfo.rigidbody.velocity = Vector2.zero;
            currentPachinkoInfo.rigidbody.angularVelocity = 0;
            currentPachinkoInfo.rigidbody.inertia = 0;
            // One kinematic step lets the physics scene take the moved position with zero velocity
            // before the body turns dynamic again; this step also advances the copied pegs.
            currentPachinkoInfo.rigidbody.isKinematic = true;
            _predictionPhysicsScene.Simulate(Time.fixedDeltaTime);
            currentPachinkoInfo.rigidbody.isKinematic = false;
            // Clears the per-shot flags so the next line's loop can run.
            currentPachinkoInfo.pachinko.HasDummyCollided = false;
            currentPachinkoInfo.rigidbody.simulated = true;
            currentPachinkoInfo.pachinko.MaxBounceCount = _bounceCount;
            currentPachinkoInfo.pachinko.IsDummy = true;

            if (currentPachinkoInfo.pierce != null)
            {
                // Re-enables the colliders the pierce behaviour switched off during the shot and
                // restores its starting layer.
                currentPachinkoInfo.pierce.RestartPierceForSimulation();
            }

            currentPachinkoInfo.ResetPhysicsAttributes();
        }
    }

    /// <summary>
    /// Only stops coroutines started on this component.
    /// </summary>
    public void StopPredictionDebug()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Copies state from each live original onto its paired copy, one dictionary at a time.
    /// </summary>
    private void UpdatePredictionPegs()
    {
        foreach (var ogPeg in _movingPegs.Keys)
        {
            // Copying Position & Scale from OG Peg
            _movingPegs[ogPeg].SetPosition(ogPeg.GetPosition());
            _movingPegs[ogPeg].SetScale(ogPeg.GetScale());
        }

        foreach (var ogPeg in _collisionTogglePegs.Keys)
        {
            _collisionTogglePegs[ogPeg].SetCollisionEnabled(ogPeg.GetCollisionEnabled());
        }

        foreach (var ogLayerChanger in _layerChangers.Keys)
        {
            _layerChangers[ogLayerChanger].SetLayer(ogLayerChanger.GetLayer());
        }
    }

    /// <summary>
    /// Affects the main line and every static line; markers are hidden only when the lines are
    /// turned off.
    /// </summary>
    public void SetLineRendererStatus(bool status)
    {
        _lineRenderer.enabled = status;

        foreach (var data in _staticPredictionLinesData)
        {
            data.lineRenderer.enabled = status;
        }

        if (status == false)
        {
            foreach (var bounce in _bounceIndicatorList)
            {
                bounce.SetActive(false);
            }

            foreach (var destroyed in _destroyedIndicatorList)
            {
                destroyed.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Hides the preview and disables every simulation-updated object in the copied layout.
    /// </summary>
    public void PlayerFired()
    {
        SetLineRendererStatus(false);
        foreach (var updateable in _updateableSceneObjs)
        {
            updateable.Disable();
        }
    }

    private void CreateBounceIndicator(Vector3 collisionPoint, Vector3 collisionOrbPosition)
    {
        var poolObject = _bounceIndicatorObjectPool.GetPooledObject();

        var scale = poolObject.transform.localScale.x + _additionalBounceOffset;

        // The marker is moved from the contact point toward the orb by the scaled fraction; a
        // local x scale of 0.3 plus 0.15 places it 45 percent of the way.
        var position = collisionPoint + ((collisionOrbPosition - collisionPoint) * scale);
        poolObject.transform.position = position;

        poolObject.SetActive(true);
        if (!_bounceIndicatorList.Contains(poolObject))
            _bounceIndicatorList.Add(poolObject);
    }

    private void CreateDestroyedIndicator(Vector3 destroyedPos)
    {
        // Without a destroyed-indicator prefab no pool exists, so nothing is shown.
        if (_destroyedIndicatorObjectPool == null)
            return;
        var poolObject = _destroyedIndicatorObjectPool.GetPooledObject();

        poolObject.transform.position = destroyedPos;

        poolObject.SetActive(true);
        if (!_destroyedIndicatorList.Contains(poolObject))
            _destroyedIndicatorList.Add(poolObject);
    }

    private void OnDestroy()
    {
        // Destroys the copied layouts and clears the pairing dictionaries.
        KillAllPegs();
    }


}
