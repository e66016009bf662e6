/*
 * Captures a pegboard GameObject hierarchy as a serializable tree of records and rebuilds scene
 * objects from those records. ParsePegboard drives ParseRecursive. ParseRecursive gives each
 * transform at most one prefab record from ScanForPegComponents. It then collects behaviour
 * records through ScanForPegAttributes for pegs, or through ScanForParentTransformComponents and
 * ScanForPegHazards for everything else. Each record's constructor copies settings from the live
 * component. Its CreateInstance either instantiates a prefab from PegLayoutLoader's static asset
 * cache or adds the behaviour to the given transform. Records that link to other rebuilt objects
 * implement IPostProcessAction and resolve those links after their own CreateInstance has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Battle;
using Battle.Pachinko.Obstacles;
using Battle.PegBehaviour;
using Loading.Pegboards;
using NaughtyAttributes;
using Peglin.OdinSerializer;
using LORVENEX.Scenarios;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.U2D;

public class PegboardParser
{
    /// <summary>
    /// Record kinds, grouped by how they are scanned and rebuilt. Constructors turn a member into a
    /// string through componentTypesMap, and that string, not the enum value, is what a record
    /// stores in componentType.
    /// </summary>
    public enum ComponentType
    {
        // prefabs first
        RegularPeg,
        BezierMeshGenerator,
        SlimeOnlyPeg,
        Bomb,
        IndestructiblePeg,
        BouncerPeg,
        
        // attributes second
        InvisibleOnAwake,
        FlickeringPeg,
        LinearPegMovement,
        MirroredPeg,
        OffsetPositionOnStart,
        PegMoveAndReturn,
        
        // parent pegboards third
        PegBlock,
        RandomPegField,
        PegTeleport,
        RotatingPegCircle,
        FireworkMovement,
        FlickeringPegLoopCreator,
        PegSquareMovement,
        ScenarioNavigationBonusChest,

        // hazards
        PegboardBlackHole,
        RandomObscuredPegGrid,
        Bouncer,
        BouncerMines,

        // hard-coupled components
        DragonPegLayoutSimulator,
        PegLayoutAlternator
    }

    /// <summary>
    /// String tags stored in Component.componentType. Every constructor here that assigns
    /// componentType indexes a key present in this map. Indexing a member with no entry, such as
    /// ScenarioNavigationBonusChest or PegLayoutAlternator, throws KeyNotFoundException, so add an
    /// entry before using a new member in a constructor.
    /// </summary>
    public static readonly Dictionary<ComponentType, string> componentTypesMap = new Dictionary<ComponentType, string>()
    {
        { ComponentType.RegularPeg, "peg_regular" },
        { ComponentType.BezierMeshGenerator, "peg_long" },
        { ComponentType.SlimeOnlyPeg, "peg_slime_only" },
        { ComponentType.Bomb, "peg_bomb" },
        { ComponentType.IndestructiblePeg, "indestructible_peg" },
        { ComponentType.BouncerPeg, "bouncer_peg" },

        { ComponentType.InvisibleOnAwake, "attr_invisible_on_awake" },
        { ComponentType.FlickeringPeg, "attr_flickering_peg" },
        { ComponentType.LinearPegMovement, "attr_moving_peg_linear" },
        { ComponentType.MirroredPeg, "attr_mirrored_peg" },
        { ComponentType.OffsetPositionOnStart, "attr_offset_pos_on_start" },
        { ComponentType.PegMoveAndReturn, "attr_moving_peg_return" },

        { ComponentType.PegBlock, "parent_peg_block" },
        { ComponentType.RandomPegField, "parent_random_peg_field" },
        { ComponentType.PegTeleport, "parent_random_peg_field" },
        { ComponentType.RotatingPegCircle, "parent_rotating_peg_circle" },
        { ComponentType.FireworkMovement, "parent_firework_movement" },
        { ComponentType.FlickeringPegLoopCreator, "parent_flickering_loop" },

        { ComponentType.PegboardBlackHole, "obstacle_black_hole" },
        { ComponentType.RandomObscuredPegGrid, "obstacle_obscured_peg_grid" },
        { ComponentType.Bouncer, "obstacle_bouncer" },
        { ComponentType.BouncerMines, "obstacle_bouncer_mines" },

        { ComponentType.DragonPegLayoutSimulator, "dragon_peg_layout_simulator " },
        { ComponentType.PegSquareMovement, "peg_square_movement" }
    };

    /// <summary>
    /// Entry point. Records the root's world position twice, on PegboardData and on its
    /// TransformData. Scans only the root's grouping behaviours, never peg or hazard prefabs. Then
    /// walks the descendants and serializes the finished tree to disk.
    /// </summary>
    public void ParsePegboard(GameObject pegboard)
    {
        PegboardData data = new PegboardData();
        // The GameObject name also becomes the output file name, so two boards with the same name
        // write to the same file.
        data.name = pegboard.name;
        data.posX = pegboard.transform.position.x;
        data.posY = pegboard.transform.position.y;
        
        TransformData td = new TransformData(pegboard.transform);
        // This list holds exactly one root entry. Every other TransformData hangs off it through
        // child lists.
        data.transforms.Add(td);

        // The root can carry grouping behaviours such as PegBlock or PegLayoutAlternator, so it is
        // scanned like a non-peg child. ParseRecursive itself only visits children, never the
        // object it is given.
        ScanForParentTransformComponents(pegboard.transform, td);
        
        ParseRecursive(pegboard, data, td);

        // Odin's binary format writes the graph reachable from data, keeping each record as its
        // concrete Component subclass.
        byte[] bytes = SerializationUtility.SerializeValue(data, DataFormat.Binary);
        // The target is Application.dataPath/Data/Pegboards/<name>.bytes. WriteAllBytes replaces
        // an existing file of that name and throws if the folder does not exist.
        File.WriteAllBytes(Path.Combine(Application.dataPath, "Data/Pegboards/"+pegboard.name+".bytes"), bytes);
    }

    /// <summary>
    /// Walks the direct children of obj and attaches a TransformData for each to parent. A child
    /// holding a peg-type component ends the descent, unless it is a long peg. A long peg's
    /// children are still visited with parentIsLongPeg set, so stray pegs under it get a warning.
    /// Every other child is scanned for grouping behaviours and hazards, then descended into.
    /// Example: Board &gt; Group &gt; PegA records Group, then PegA under Group, and never looks
    /// inside PegA.
    /// </summary>
    public void ParseRecursive( GameObject obj, PegboardData pegboardData, TransformData parent, bool parentIsLongPeg = false)
    {
        if (obj == null)
            return;

        // Enumerating a Transform yields only its direct children. Depth comes from the recursive
        // calls below.
        foreach (Transform child in obj.transform)
        {
            if (child == null)
                continue;
            
            // Captures name, world position, local scale and activeSelf before any scan, so every
            // visited child is recorded even when no component matches.
            TransformData td = new TransformData(child);
            
            // With a null parent the child nodes are still built and scanned but attached to
            // nothing.
            if(parent != null)
                parent.child.Add(td);

            // ScanForPegComponents both tests and fills td.prefab, so the branch choice and the
            // prefab record come from one call.
            if (ScanForPegComponents(child, td))
            {
                // Reached only through the long-peg recursion. The peg is still recorded; the
                // warning only reports the nesting.
                if (parentIsLongPeg) {
                    Debug.LogWarning("Found regular pegs parented to long pegs in object " + obj.name + ", peg layout " + pegboardData.name);
                }

                // The peg attribute scan differs from the grouping scan. It also picks up
                // InvisibleOnAwake, FlickeringPeg and OffsetPositionOnStart, and skips grouping
                // behaviours such as PegBlock or PegMoveAndReturn.
                ScanForPegAttributes(child, td);

                // Children of any other peg prefab are never visited. Those prefabs are rebuilt
                // whole from their asset, while a long peg's children are recorded as parsed.
                if (td.prefab is LongPegData)
                    ParseRecursive(child.gameObject, pegboardData, td, true);
            }
            else
            {
                ScanForParentTransformComponents(child, td);
                // Runs after the grouping scan and may set td.prefab, so a black hole object can
                // carry both a prefab record and behaviour records.
                ScanForPegHazards(child, td);
                
                ParseRecursive(child.gameObject, pegboardData, td);
            }
        }
    }

    /// <summary>
    /// Returns true on the first match and stores that single record in td.prefab, so the check
    /// order is a priority order. For example, an object with both FireworkMovement and RegularPeg
    /// is recorded only as a firework. GetComponent also matches subclasses, and a new type that
    /// sits beside a RegularPeg must be tested above the RegularPeg check to be chosen. Returns
    /// false and leaves td.prefab untouched when no peg type is present.
    /// </summary>
    private bool ScanForPegComponents(Transform t, TransformData td)
    {
        FireworkMovement fireworkMovement = t.gameObject.GetComponent<FireworkMovement>();

        if (fireworkMovement != null)
        {
            td.prefab = new FireworkMovementData(fireworkMovement);
            return true;
        }

        // A Bouncer counts as a peg here, so nothing below it is parsed; BouncerData rebuilds it
        // from a fixed asset.
        Bouncer bouncer = t.gameObject.GetComponent<Bouncer>();
        if (bouncer != null) {
            td.prefab = new BouncerData(bouncer);
            return true;
        }
        
        // A long peg is recognised by its BezierMeshGenerator. This true result is what lets
        // ParseRecursive recurse with parentIsLongPeg set.
        BezierMeshGenerator bmGen = t.gameObject.GetComponent<BezierMeshGenerator>();

        if (bmGen != null)
        {
            td.prefab = new LongPegData(bmGen);
            return true;
        }

        SlimeOnlyPeg slimePeg = t.gameObject.GetComponent<SlimeOnlyPeg>();

        if (slimePeg != null)
        {
            // Slime-only pegs carry no settings, so this record takes no argument.
            td.prefab = new SlimeOnlyPegData();
            return true;
        }
        
        Bomb bomb = t.gameObject.GetComponent<Bomb>();
        if (bomb != null)
        {
            td.prefab = new BombData(bomb);
            return true;
        }

        IndestructiblePeg ind = t.gameObject.GetComponent<IndestructiblePeg>();
        
        if (ind != null)
        {
            td.prefab = new IndestructiblePegData(ind);
            return true;
        }

        BouncerPeg bouncerPeg = t.gameObject.GetComponent<BouncerPeg>();
        
        if (bouncerPeg != null)
        {
            td.prefab = new BouncerPegData(bouncerPeg);
            return true;
        }

        RegularPeg peg = t.gameObject.GetComponent<RegularPeg>();
        
        if (peg != null)
        {
            td.prefab = new RegularPegData(peg);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds one record per attribute component found on a peg, in the fixed order of the checks. An
    /// absent component adds nothing, so a plain peg ends with an empty components list.
    /// </summary>
    private void ScanForPegAttributes(Transform t, TransformData td)
    {
        InvisibleOnAwake invisComp = t.gameObject.GetComponent<InvisibleOnAwake>();
        if (invisComp != null)
        {
            td.components.Add(new InvisibleOnAwakeData(invisComp));
        }

        FlickeringPeg flick = t.gameObject.GetComponent<FlickeringPeg>();
        if (flick != null)
        {
            td.components.Add(new FlickeringPegData(flick));
        }

        LinearPegMovement linearMover = t.gameObject.GetComponent<LinearPegMovement>();

        if (linearMover != null)
        {
            td.components.Add(new LinearPegMovementData(linearMover));
        }

        MirroredPeg mirrorPeg = t.gameObject.GetComponent<MirroredPeg>();

        if (mirrorPeg != null)
        {
            td.components.Add(new MirroredPegData(mirrorPeg));
        }

        OffsetPositionOnStart offsetComp = t.gameObject.GetComponent<OffsetPositionOnStart>();

        // The implicit bool conversion of a Unity object gives the same result as the != null
        // checks used elsewhere here.
        if (offsetComp)
        {
            td.components.Add(new OffsetPositionOnStartData(offsetComp));
        }
    }

    /// <summary>
    /// Collects behaviour records for non-peg objects, including the root. The checks are
    /// independent, so one object can yield several records, appended in the order of the checks
    /// below.
    /// </summary>
    private void ScanForParentTransformComponents(Transform t, TransformData td)
    {
        LinearPegMovement linearMover = t.gameObject.GetComponent<LinearPegMovement>();

        if (linearMover != null)
        {
            td.components.Add(new LinearPegMovementData(linearMover));
        }

        PegBlock pb = t.gameObject.GetComponent<PegBlock>();

        if (pb != null)
        {
            td.components.Add(new PegBlockData(pb));
        }

        RandomPegField rpf = t.gameObject.GetComponent<RandomPegField>();

        if (rpf != null)
        {
            td.components.Add(new RandomPegFieldData(rpf));
        }
        
        PegTeleport pt = t.gameObject.GetComponent<PegTeleport>();

        if (pt != null)
        {
            td.components.Add(new PegTeleportData(pt));
        }

        RotatingPegCircle rc = t.gameObject.GetComponent<RotatingPegCircle>();

        if (rc != null)
        {
            td.components.Add(new RotatingPegCircleData(rc));
        }

        PegMoveAndReturn pmr = t.gameObject.GetComponent<PegMoveAndReturn>();

        if (pmr != null)
        {
            td.components.Add(new PegMoveAndReturnData(pmr));
        }

        FlickeringPegLoopCreator flc = t.gameObject.GetComponent<FlickeringPegLoopCreator>();

        if (flc != null)
        {
            td.components.Add(new FlickeringPegLoopCreatorData(flc));
        }

        // The live type is DragonPegLayoutSimulation; its record is tagged
        // DragonPegLayoutSimulator.
        DragonPegLayoutSimulation dps = t.gameObject.GetComponent<DragonPegLayoutSimulation>();

        if (dps != null)
        {
            td.components.Add(new DragonPegLayoutSimData(dps));
        }

        PegSquareMovement psm = t.gameObject.GetComponent<PegSquareMovement>();

        if (psm != null)
        {
            td.components.Add(new PegSquareMovementData(psm));
        }

        // Stored as a behaviour record, not in td.prefab, even though its CreateInstance
        // instantiates a prefab.
        RandomObscuredPegGrid ropg = t.gameObject.GetComponent<RandomObscuredPegGrid>();
        if(ropg != null)
            td.components.Add(new RandomObscuredPegGridData());

        // The record constructor reads initialPeg's name, so this component must have its initial
        // peg assigned when parsed.
        RefreshingRevealsPegsBehaviour rrpb = t.gameObject.GetComponent<RefreshingRevealsPegsBehaviour>();
        if (rrpb != null) {
            td.components.Add(new RefreshingRevealsPegsData(rrpb));
        }

        // PegLocationData reads pegPrefab.name, so pegPrefab must be set on the component.
        PegLocation pegLoc = t.gameObject.GetComponent<PegLocation>();
        if (pegLoc != null) {
            td.components.Add(new PegLocationData(pegLoc));
        }
        
        // Both pegboard references must be set, since the record constructor reads their names.
        PegLayoutAlternator alternator = t.gameObject.GetComponent<PegLayoutAlternator>();
        if (alternator != null) {
            td.components.Add(new PegLayoutAlternatorData(alternator));
        }
        
        MirroredPeg mp = t.gameObject.GetComponent<MirroredPeg>();

        if (mp != null)
        {
            td.components.Add(new MirroredPegData(mp));
        }

        // PegSpawnPosition has no copied settings; the record only marks that the component was
        // present.
        if (t.gameObject.GetComponent<PegSpawnPosition>() != null) {
            td.components.Add(new PegSpawnPositionData());
        }

        PaintingBoardSection pbs = t.gameObject.GetComponent<PaintingBoardSection>();
        if (pbs != null) {
            td.components.Add(new PaintingBoardSectionData(pbs));
        }

        ScenarioNavigationBonusChest navigationBonusChest = t.gameObject.GetComponent<ScenarioNavigationBonusChest>();
        if (navigationBonusChest != null) {
            td.components.Add(new ScenarioNavigationBonusChestData(navigationBonusChest));
        }
    }

    /// <summary>
    /// Called only for transforms where ScanForPegComponents found nothing. A black hole therefore
    /// fills an empty td.prefab and never replaces a peg record.
    /// </summary>
    private void ScanForPegHazards(Transform t, TransformData td)
    {
        PegboardBlackHole blackHolep = t.gameObject.GetComponent<PegboardBlackHole>();

        if (blackHolep != null)
        {
            td.prefab = new PegboardBlackHoleData(blackHolep);
        }
    }

    /// <summary>
    /// Root of the serialized graph: the board's name and world position, plus a single-entry list
    /// holding the root TransformData.
    /// </summary>
    [Serializable]
    public class PegboardData
    {
        public string name = "";
        public float posX;
        public float posY;
        public List<TransformData> transforms = new List<TransformData>();
    }

    /// <summary>
    /// One node per recorded transform. Position is the world position, and the prefab records pass
    /// it to Instantiate as a world position, so rebuilt objects take it regardless of where the
    /// new parent sits. Scale is local. Rotation is not recorded, so rebuilt prefabs use
    /// Quaternion.identity.
    /// </summary>
    [Serializable]
    public class TransformData
    {
        public string name;

        public float posX;
        public float posY;
        public float scaleX;
        public float scaleY;
        /// <summary>
        /// At most one prefab-type record, either a peg or a hazard. Null for plain grouping
        /// objects.
        /// </summary>
        public Component prefab;
        /// <summary>
        /// activeSelf, not activeInHierarchy, so an object hidden only by an inactive ancestor is
        /// still recorded as enabled.
        /// </summary>
        public bool enabled;
        
        /// <summary>
        /// Child nodes in sibling order, as Transform enumeration returns them.
        /// </summary>
        [SerializeField]
        public List<TransformData> child = new List<TransformData>();

        /// <summary>
        /// Behaviour records; each one's CreateInstance adds its component to the transform it is
        /// given.
        /// </summary>
        public List<Component> components = new List<Component>();

        public TransformData(Transform t)
        {
            name = t.name;

            posX = t.position.x;
            posY = t.position.y;
            scaleX = t.localScale.x;
            scaleY = t.localScale.y;
            enabled = t.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Base record; the default CreateInstance builds nothing and returns null. Subclasses follow
    /// one of two patterns. Prefab records instantiate an asset at the node's position under parent
    /// and return the new object's transform. Behaviour records add a component onto parent itself
    /// and return parent unchanged.
    /// </summary>
    [Serializable]
    public class Component
    {
        /// <summary>
        /// Tag from componentTypesMap, set by the constructors that assign it.
        /// </summary>
        public string componentType;

        public virtual Transform CreateInstance(TransformData td, Transform parent)
        {
            return null;
        }

        /// <summary>
        /// Most behaviour records copy the source component's enabled flag here and reapply it
        /// after setting their fields. It defaults to true otherwise.
        /// </summary>
        public bool enabled = true;
    }

    /// <summary>
    /// Records a standard peg's type, slime type, blocker flags, coin override and sprite colour.
    /// At rebuild, the DULL type selects the DullPeg asset and every other type selects RegularPeg.
    /// The captured values are then written over the prefab's defaults.
    /// </summary>
    [Serializable]
    public class RegularPegData : Component
    {
        /// <summary>
        /// Static fields are not part of the serialized record, so asset keys live in code rather
        /// than in the .bytes file.
        /// </summary>
        private static AssetReference RegularPegAssetReference = new AssetReference("RegularPeg");
        private static AssetReference DullPegAssetReference = new AssetReference("DullPeg");

        public Peg.PegType pegType;
        public Peg.SlimeType slimeType;
        public bool specialPegBlocker;
        public bool coinBlocker;
        public int numCoinOverride;

        public Color color;

        public RegularPegData(RegularPeg peg)
        {
            componentType = componentTypesMap[ComponentType.RegularPeg];
            pegType = peg.pegType;
            slimeType = peg.slimeType;
            numCoinOverride = peg.numCoinOverride;
            specialPegBlocker = peg.specialPegBlocker;
            coinBlocker = peg.coinBlocker;

            SpriteRenderer sr = peg.GetComponent<SpriteRenderer>();
            // A peg without a SpriteRenderer records white, which then becomes the rebuilt peg's
            // tint.
            color = sr != null ? sr.color : Color.white;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {

            GameObject pegPrefab;
            if (pegType == Peg.PegType.DULL)
            {
                // CheckAndSavePegboardAsset is called first so that the pegboardAssets lookup by
                // RuntimeKey string finds an entry. Every prefab record below uses the same
                // load-then-index pair.
                PegLayoutLoader.CheckAndSavePegboardAsset(DullPegAssetReference);
                pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[DullPegAssetReference.RuntimeKey.ToString()];
            } else {
                PegLayoutLoader.CheckAndSavePegboardAsset(RegularPegAssetReference);
                pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[RegularPegAssetReference.RuntimeKey.ToString()];
            }

            Vector3 pos = new Vector3(td.posX, td.posY);
            Vector3 scale = new Vector3(td.scaleX, td.scaleY);

            // Instantiate with a parent treats pos as a world position; the prefab's rotation is
            // replaced with identity.
            GameObject peg = GameObject.Instantiate(pegPrefab, pos, Quaternion.identity, parent);
            peg.transform.localScale = scale;
            peg.transform.name = td.name;
            // If the prefab asset is active, its Awake methods run during Instantiate, before this
            // SetActive call.
            peg.SetActive(td.enabled);

            // The prefab must carry RegularPeg and SpriteRenderer. Otherwise GetComponent returns
            // null and the assignments below throw.
            RegularPeg rp = peg.GetComponent<RegularPeg>();
            rp.pegType = pegType;
            rp.slimeType = slimeType;
            rp.numCoinOverride = numCoinOverride;
            rp.specialPegBlocker = specialPegBlocker;
            rp.coinBlocker = coinBlocker;
            rp.GetComponent<SpriteRenderer>().color = color;

            return rp.transform;
        }
    }

    /// <summary>
    /// Records a long peg: its generator's snap-data asset, its disappear time, and the SpriteShape
    /// spline that defines its curve. Rebuild instantiates the LongPegGenerator asset and re-links
    /// the snap data by enum. It then copies the spline point by point and has the curve manager
    /// generate the segments.
    /// </summary>
    [Serializable]
    public class LongPegData : Component
    {
        /// <summary>
        /// Enum form of the four known snap-data assets, stored instead of the asset itself.
        /// ObjectToSnapData and CreateInstance translate between it and the asset names below.
        /// </summary>
        public enum SnapData
        {
            Default,
            Extra,
            BothSides,
            BothSidesExtraLong
        }

        /// <summary>
        /// Each name serves both as the key in SnapDataRefs and as the match string in
        /// ObjectToSnapData.
        /// </summary>
        private const string DEFAULT_SNAP = "DefaultLongPegSnapData";
        private const string BOTH_SIDES_SNAP = "BothSidesLongPegSnapData";
        private const string EXTRA_SNAP = "ExtraSnapLongPegSnapData";
        private const string BOTH_SIDES_EXTRA_LONG = "BothSidesExtraLongPegSnapData";
        private static AssetReference LongPegGeneratorAssetRef = new AssetReference("LongPegGenerator");

        public static Dictionary<string, AssetReference> SnapDataRefs = new Dictionary<string, AssetReference>()
        {
            { DEFAULT_SNAP, new AssetReference(DEFAULT_SNAP) },
            { BOTH_SIDES_SNAP, new AssetReference(BOTH_SIDES_SNAP) },
            { EXTRA_SNAP, new AssetReference(EXTRA_SNAP) },
            { BOTH_SIDES_EXTRA_LONG, new AssetReference(BOTH_SIDES_EXTRA_LONG) }
        };

        public SnapData snapData;
        public float timeToDisappear;
        /// <summary>
        /// The live Spline taken from the SpriteShapeController; CreateInstance reads it only
        /// through its accessor methods.
        /// </summary>
        public Spline spline;

        public LongPegData(BezierMeshGenerator component)
        {
            componentType = componentTypesMap[ComponentType.BezierMeshGenerator];
            snapData = ObjectToSnapData(component.longPegSnapData);
            timeToDisappear = component.timeToDisappear;
            // Requires a SpriteShapeController on the same object; if GetComponent returns null
            // this line throws.
            spline = component.GetComponent<SpriteShapeController>().spline;
        }

        /// <summary>
        /// Matches the asset by name. Example: an asset named BothSidesLongPegSnapData maps to
        /// SnapData.BothSides. An unrecognised name logs an error and records Default, so the
        /// rebuilt peg uses default snapping.
        /// </summary>
        private SnapData ObjectToSnapData(LongPegSnapData data)
        {
            switch (data.name)
            {
                case DEFAULT_SNAP:
                    return SnapData.Default;
                case BOTH_SIDES_SNAP:
                    return SnapData.BothSides;
                case EXTRA_SNAP:
                    return SnapData.Extra;
                case BOTH_SIDES_EXTRA_LONG:
                    return SnapData.BothSidesExtraLong;
                default:
                    Debug.LogError("Did not find long peg snap data for " + data.name);
                    return SnapData.Default;
            }

        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegLayoutLoader.CheckAndSavePegboardAsset(LongPegGeneratorAssetRef);
            // Loads the snap-data assets into PegLayoutLoader.snapDataAssets, which the switch
            // below indexes by RuntimeKey string.
            PegLayoutLoader.LoadLongPegSnapData();
            GameObject pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[LongPegGeneratorAssetRef.RuntimeKey.ToString()];
            
            Vector3 pos = new Vector3(td.posX, td.posY);
            Vector3 scale = new Vector3(td.scaleX, td.scaleY);

            GameObject pegGenerator = GameObject.Instantiate(pegPrefab, pos, Quaternion.identity, parent);
            pegGenerator.transform.localScale = scale;
            pegGenerator.transform.name = td.name;
            pegGenerator.SetActive(td.enabled);

            BezierMeshGenerator generator = pegGenerator.GetComponent<BezierMeshGenerator>();

            // Any value not listed here falls back to the
            // default snap data.
            switch (snapData)
            {
                case LongPegData.SnapData.Extra:
                    // Each case indexes snapDataAssets with the RuntimeKey of the matching
                    // SnapDataRefs entry, which must have been loaded by the call above.
                    generator.longPegSnapData = PegLayoutLoader.snapDataAssets[SnapDataRefs[EXTRA_SNAP].RuntimeKey.ToString()];
                    break;
                case LongPegData.SnapData.BothSides:
                    generator.longPegSnapData = PegLayoutLoader.snapDataAssets[SnapDataRefs[BOTH_SIDES_SNAP].RuntimeKey.ToString()];
                    break;
                case LongPegData.SnapData.BothSidesExtraLong:
                    generator.longPegSnapData = PegLayoutLoader.snapDataAssets[SnapDataRefs[BOTH_SIDES_EXTRA_LONG].RuntimeKey.ToString()];
                    break;
                case LongPegData.SnapData.Default:
                default:
                    generator.longPegSnapData = PegLayoutLoader.snapDataAssets[SnapDataRefs[DEFAULT_SNAP].RuntimeKey.ToString()];
                    break;
            }
            generator.timeToDisappear = timeToDisappear;

            SpriteShapeController controller = pegGenerator.GetComponent<SpriteShapeController>();
            // The prefab's own points are cleared so only recorded points remain. Inserting at
            // index i into a list of i points appends, so a recorded 3-point curve is rebuilt as
            // points 0, 1 and 2 in the same order.
            controller.spline.Clear();
            controller.spline.isOpenEnded = spline.isOpenEnded;
            for (int i = 0; i < spline.GetPointCount(); ++i)
            {
                controller.spline.InsertPointAt(i, spline.GetPosition(i));
                // The remaining per-point settings are copied after each point's position is
                // inserted, so each point matches the recorded spline.
                controller.spline.SetTangentMode(i, spline.GetTangentMode(i));
                controller.spline.SetCorner(i, spline.GetCorner(i));
                controller.spline.SetHeight(i, spline.GetHeight(i));
                controller.spline.SetLeftTangent(i, spline.GetLeftTangent(i));
                controller.spline.SetRightTangent(i, spline.GetRightTangent(i));
                controller.spline.SetSpriteIndex(i, spline.GetSpriteIndex(i));
            }

            // Update the curve to generate longpegs based on the spline
            pegGenerator.GetComponent<BezierCurveManager>().GenerateLongPegs();

            // The generator lives on the instantiated object itself, so this is that object's
            // transform.
            return generator.transform;
        }
    }

    /// <summary>
    /// Records whether a bomb is rigged. At rebuild the flag chooses between the BombRigged and
    /// Bomb assets and is written back onto the instance's Bomb component.
    /// </summary>
    [Serializable]
    public class BombData : Component
    {
        public static AssetReference BombAssetRef = new AssetReference("Bomb");
        public static AssetReference RiggedBombAssetRef = new AssetReference("BombRigged");

        public bool isRigged;

        public BombData(Bomb c)
        {
            isRigged = c.isRigged;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            GameObject pegPrefab;
            if (isRigged)
            {
                PegLayoutLoader.CheckAndSavePegboardAsset(RiggedBombAssetRef);
                pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[(RiggedBombAssetRef).RuntimeKey.ToString()];
            }
            else
            {
                PegLayoutLoader.CheckAndSavePegboardAsset(BombAssetRef);
                pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[(BombAssetRef).RuntimeKey.ToString()];
            }
            Vector3 pos = new Vector3(td.posX, td.posY);
            Vector3 scale = new Vector3(td.scaleX, td.scaleY);

            GameObject bombPeg = UnityEngine.Object.Instantiate(pegPrefab, pos, Quaternion.identity, parent);
            bombPeg.transform.localScale = scale;
            bombPeg.transform.name = td.name;
            bombPeg.SetActive(td.enabled);

            Bomb bomb = bombPeg.GetComponent<Bomb>();
            bomb.isRigged = isRigged;
            
            return bomb.transform;
        }
    }

    /// <summary>
    /// No settings: rebuild only instantiates the SlimeOnlyPeg asset with the recorded position,
    /// scale, name and active state.
    /// </summary>
    [Serializable]
    public class SlimeOnlyPegData : Component
    {
        public static AssetReference AssetRef = new AssetReference("SlimeOnlyPeg");

        public SlimeOnlyPegData() {
            componentType = componentTypesMap[ComponentType.SlimeOnlyPeg];
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegLayoutLoader.CheckAndSavePegboardAsset(AssetRef);
            GameObject pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[AssetRef.RuntimeKey.ToString()];

            Vector3 pos = new Vector3(td.posX, td.posY);
            Vector3 scale = new Vector3(td.scaleX, td.scaleY);

            GameObject slimePeg = GameObject.Instantiate(pegPrefab, pos, Quaternion.identity, parent);
            slimePeg.transform.localScale = scale;
            slimePeg.transform.name = td.name;
            slimePeg.SetActive(td.enabled);

            return slimePeg.transform;
        }
    }

    /// <summary>
    /// The constructor reads nothing from the peg, so the rebuilt object gets whatever the
    /// IndestructiblePeg asset defines.
    /// </summary>
    [Serializable]
    public class IndestructiblePegData : Component
    {
        public static AssetReference AssetRef = new AssetReference("IndestructiblePeg");

        public IndestructiblePegData(IndestructiblePeg peg) {
            componentType = componentTypesMap[ComponentType.IndestructiblePeg];
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegLayoutLoader.CheckAndSavePegboardAsset(AssetRef);
            GameObject pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[AssetRef.RuntimeKey.ToString()];

            Vector3 pos = new Vector3(td.posX, td.posY);
            Vector3 scale = new Vector3(td.scaleX, td.scaleY);

            GameObject indPeg = GameObject.Instantiate(pegPrefab, pos, Quaternion.identity, parent);
            indPeg.transform.localScale = scale;
            indPeg.transform.name = td.name;
            indPeg.SetActive(td.enabled);

            return indPeg.transform;
        }
    }

    /// <summary>
    /// Only the enabled flag is carried. A freshly added InvisibleOnAwake keeps its component
    /// defaults for everything else.
    /// </summary>
    [Serializable]
    public class InvisibleOnAwakeData : Component
    {
        public InvisibleOnAwakeData(InvisibleOnAwake c) {
            componentType = componentTypesMap[ComponentType.InvisibleOnAwake];
            enabled = c.enabled;
        }

        /// <summary>
        /// parent is the object that receives the component and is returned unchanged, the shape
        /// every behaviour record follows.
        /// </summary>
        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            InvisibleOnAwake invis = parent.gameObject.AddComponent<InvisibleOnAwake>();
            invis.enabled = enabled;

            return parent;
        }
    }

    /// <summary>
    /// Carries the flicker timings (initial delay, min and max delay, fade time) and the fromInvis
    /// flag, all copied onto a newly added FlickeringPeg.
    /// </summary>
    [Serializable]
    public class FlickeringPegData : Component
    {
        public float initialDelay;
        public float minDelay;
        public float maxDelay;
        public float fadeTime;
        public bool fromInvis;

        public FlickeringPegData(FlickeringPeg component) {
            componentType = componentTypesMap[ComponentType.FlickeringPeg];
            initialDelay = component.initialDelay;
            minDelay = component.minDelay;
            maxDelay = component.maxDelay;
            fadeTime = component.fadeTime;
            fromInvis = component.fromInvis;
            enabled = component.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            FlickeringPeg flick = parent.gameObject.AddComponent<FlickeringPeg>();
            flick.initialDelay = initialDelay;
            flick.minDelay = minDelay;
            flick.maxDelay = maxDelay;
            flick.fadeTime = fadeTime;
            flick.fromInvis = fromInvis;
            flick.enabled = enabled;

            return parent;
        }
    }

    /// <summary>
    /// Records the movement settings together with the object's Rigidbody2D settings, because
    /// rebuild recreates both components on the target object.
    /// </summary>
    [Serializable]
    public class LinearPegMovementData : Component
    {
        public float xMovement;
        public float yMovement;
        public float leftBoundary;
        public float rightBoundary;

        public bool isKinematic;
        public float mass;
        public float drag;
        public float gravityScale;
        public float angularDrag;

        public LinearPegMovementData(LinearPegMovement component) {
            xMovement = component.xMovement;
            yMovement = component.yMovement;
            leftBoundary = component.leftBoundary;
            rightBoundary = component.rightBoundary;
            Rigidbody2D rb = component.GetComponent<Rigidbody2D>();
            // Without a Rigidbody2D the error is logged and the physics fields keep their
            // defaults, false and zeros. CreateInstance then applies those defaults to the new
            // body.
            if (rb == null)
            {
                Debug.LogError("Rigidbody shouldn't be null with LinearPegMovement!");
            }
            else
            {
                isKinematic = rb.isKinematic;
                mass = rb.mass;
                drag = rb.drag;
                gravityScale = rb.gravityScale;
                angularDrag = rb.angularDrag;
            }
            enabled = component.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            // The body is added and configured before LinearPegMovement, so the mover is attached
            // to an object whose physics is already set up.
            Rigidbody2D rb = parent.gameObject.AddComponent<Rigidbody2D>();
            rb.isKinematic = isKinematic;
            rb.mass = mass;
            rb.gravityScale = gravityScale;
            rb.drag = drag;
            rb.angularDrag = angularDrag;

            LinearPegMovement linear = parent.gameObject.AddComponent<LinearPegMovement>();
            linear.xMovement = xMovement;
            linear.yMovement = yMovement;
            linear.leftBoundary = leftBoundary;
            linear.rightBoundary = rightBoundary;
            linear.enabled = enabled;

            return parent;
        }
    }

    /// <summary>
    /// The mirror vector is stored as two floats and rebuilt as a Vector2. Both the peg attribute
    /// scan and the grouping scan produce this record.
    /// </summary>
    [Serializable]
    public class MirroredPegData : Component
    {
        public float mirrorX;
        public float mirrorY;

        public MirroredPegData(MirroredPeg component) {
            componentType = componentTypesMap[ComponentType.MirroredPeg];
            mirrorX = component.mirrorVector.x;
            mirrorY = component.mirrorVector.y;
            enabled = component.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            MirroredPeg mirror = parent.gameObject.AddComponent<MirroredPeg>();
            mirror.mirrorVector = new Vector2(mirrorX, mirrorY);
            mirror.enabled = enabled;

            return parent;
        }
    }

    /// <summary>
    /// Carries only the enabled flag. The rebuilt OffsetPositionOnStart keeps its component
    /// defaults otherwise.
    /// </summary>
    [Serializable]
    public class OffsetPositionOnStartData : Component
    {
        public OffsetPositionOnStartData(OffsetPositionOnStart c) {
            componentType = componentTypesMap[ComponentType.OffsetPositionOnStart];
            enabled = c.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            OffsetPositionOnStart invis = parent.gameObject.AddComponent<OffsetPositionOnStart>();
            invis.enabled = enabled;

            return parent;
        }
    }

    /// <summary>
    /// Stores a starting position and two target offsets as float pairs, plus a speed for each leg.
    /// Only the grouping scan creates it, so it is recorded only on non-peg objects.
    /// </summary>
    [Serializable]
    public class PegMoveAndReturnData : Component
    {
        public float startingPositionX;
        public float startingPositionY;
        public float targetOffsetAX;
        public float targetOffsetAY;
        public float targetOffsetBX;
        public float targetOffsetBY;
        public float moveToASpeed;
        public float moveToBSpeed;

        public PegMoveAndReturnData(PegMoveAndReturn c) {
            componentType = componentTypesMap[ComponentType.PegMoveAndReturn];
            startingPositionX = c.startingPosition.x;
            startingPositionY = c.startingPosition.y;
            targetOffsetAX = c.targetOffsetA.x;
            targetOffsetAY = c.targetOffsetA.y;
            targetOffsetBX = c.targetOffsetB.x;
            targetOffsetBY = c.targetOffsetB.y;
            moveToASpeed = c.moveToASpeed;
            moveToBSpeed = c.moveToBSpeed;
            enabled = c.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegMoveAndReturn moveAndReturn = parent.gameObject.AddComponent<PegMoveAndReturn>();
            moveAndReturn.startingPosition = new Vector2(startingPositionX, startingPositionY);
            moveAndReturn.targetOffsetA = new Vector2(targetOffsetAX, targetOffsetAY);
            moveAndReturn.targetOffsetB = new Vector2(targetOffsetBX, targetOffsetBY);
            moveAndReturn.moveToASpeed = moveToASpeed;
            moveAndReturn.moveToBSpeed = moveToBSpeed;
            moveAndReturn.enabled = enabled;

            return parent;
        }
    }

    /// <summary>
    /// Carries only the block width and the enabled flag.
    /// </summary>
    [Serializable]
    public class PegBlockData : Component
    {
        public float width;

        public PegBlockData(PegBlock c) {
            width = c.width;
            enabled = c.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegBlock b = parent.gameObject.AddComponent<PegBlock>();
            b.width = width;
            b.enabled = enabled;

            return parent;
        }
    }

    /// <summary>
    /// Replaces the field's peg prefab references with their asset names. Array positions are kept,
    /// so pegPrefabs[i] still lines up with pegTypeSpawnRatio[i].
    /// </summary>
    [Serializable]
    public class RandomPegFieldData : Component
    {
        public static AssetReference SquareAssetReference = new AssetReference("Square");

        public string[] pegPrefabs;
        public float[] pegTypeSpawnRatio;
        public float spawnObjectRadius;
        public int samplesBeforeRejection;
        public bool moveEveryTurn;
        public int moveObjectsRetrySampleBoost;
        public float moveTransformTime;

        public RandomPegFieldData(RandomPegField c) {
            pegPrefabs = new string[c.pegPrefabs.Length];
            for (int i = 0; i < c.pegPrefabs.Length; ++i)
            {
                // A null slot stays null instead of throwing, and keeps its index.
                pegPrefabs[i] = c.pegPrefabs[i]?.name;
            }

            // Arrays are assigned by reference, so until serialization this record shares the live
            // field's spawn-ratio array.
            pegTypeSpawnRatio = c.pegTypeSpawnRatio;
            spawnObjectRadius = c.spawnObjectRadius;
            samplesBeforeRejection = c.samplesBeforeRejection;
            moveEveryTurn = c.moveEveryTurn;
            moveObjectsRetrySampleBoost = c.moveObjectsRetrySampleBoost;
            moveTransformTime = c.moveTransformTime;
            enabled = c.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            RandomPegField field = parent.gameObject.AddComponent<RandomPegField>();

            // Each non-null name is passed to AssetReference as its key, so rebuild only finds an
            // asset whose key equals that name. Null slots stay null in the rebuilt array.
            Peg[] newPrefabs = new Peg[pegPrefabs.Length];
            for (int i = 0; i < pegPrefabs.Length; ++i)
            {
                if (pegPrefabs[i] != null)
                {
                    AssetReference ar = new AssetReference(pegPrefabs[i]);
                    PegLayoutLoader.CheckAndSavePegboardAsset(ar);
                    newPrefabs[i] = ((GameObject)PegLayoutLoader.pegboardAssets[ar.RuntimeKey.ToString()]).GetComponent<Peg>();
                }
            }

            field.pegPrefabs = newPrefabs;
            field.pegTypeSpawnRatio = pegTypeSpawnRatio;
            field.spawnObjectRadius = spawnObjectRadius;
            field.samplesBeforeRejection = samplesBeforeRejection;
            field.moveEveryTurn = moveEveryTurn;
            field.moveObjectsRetrySampleBoost = moveObjectsRetrySampleBoost;
            field.moveTransformTime = moveTransformTime;
            field.enabled = enabled;

            // The field object also gets a SpriteRenderer showing the Square sprite.
            Sprite squareSprite = PegLayoutLoader.LoadSpriteData(SquareAssetReference);

            SpriteRenderer renderer = parent.gameObject.AddComponent<SpriteRenderer>();
            renderer.sprite = squareSprite;

            return parent;
        }
    }

    /// <summary>
    /// Carries only the enabled flag. CreateInstance wires up the purchase sound and an AudioSource
    /// routed to the mixer. The post-process step then tells the chest how many bombs the rebuilt
    /// board holds.
    /// </summary>
    [Serializable]
    public class ScenarioNavigationBonusChestData : Component, IPostProcessAction
    {
        public static AssetReference uiPurchaseAudio = new AssetReference("UI_Purchase_Item");
        public static AssetReference mixerGroup = new AssetReference("SFX");

        /// <summary>
        /// Set by CreateInstance and read by DoPostProcessAction, so both must run on the same
        /// record object in that order. It is null on a freshly deserialized record.
        /// </summary>
        private ScenarioNavigationBonusChest _componentInstance;
        
        public ScenarioNavigationBonusChestData(ScenarioNavigationBonusChest c) {
            enabled = c.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            _componentInstance = parent.gameObject.AddComponent<ScenarioNavigationBonusChest>();
            // WaitForCompletion blocks until the Addressables load finishes, so building this
            // record waits for the clip and then the mixer.
            _componentInstance._bonusChestSound = Addressables.LoadAssetAsync<AudioClip>(uiPurchaseAudio).WaitForCompletion();
            
            // make an audio source for the chest
            AudioSource src = _componentInstance.gameObject.AddComponent<AudioSource>();
            // FindMatchingGroups returns every group matching Master. Only the first is used, and
            // with no match the source keeps its default output.
            AudioMixerGroup[] amg = Addressables.LoadAssetAsync<AudioMixer>(mixerGroup).WaitForCompletion().FindMatchingGroups("Master");

            if (amg.Length > 0)
            {
                src.outputAudioMixerGroup = amg[0];
            }
            _componentInstance.enabled = enabled;

            return _componentInstance.transform;
        }

        public void DoPostProcessAction(Transform root)
        {
            // GetComponentsInChildren includes root itself and by default skips inactive objects,
            // so bombs built with enabled false are not counted. Example: three active bombs and
            // one inactive bomb pass 3.
            int bombCount = root.GetComponentsInChildren<Bomb>().Length;
            _componentInstance.SetNumberOfBombs(bombCount);
        }
    }

    /// <summary>
    /// Stores the movement percentage, disappear time, disappear vector and teleport offset, with
    /// both vectors split into float pairs.
    /// </summary>
    [Serializable]
    public class PegTeleportData : Component
    {
        public float percentMovement;
        public float disappearTime;
        public float disappearVectorX;
        public float disappearVectorY;
        public float offsetX;
        public float offsetY;

        public PegTeleportData(PegTeleport c) {
            percentMovement = c.percentMovement;
            disappearTime = c.disappearTime;
            disappearVectorX = c.disappearVector.x;
            disappearVectorY = c.disappearVector.y;
            enabled = c.enabled;
            offsetX = c.teleportOffset.x;
            offsetY = c.teleportOffset.y;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegTeleport tele = parent.gameObject.AddComponent<PegTeleport>();
            tele.percentMovement = percentMovement;
            tele.disappearTime = disappearTime;
            tele.disappearVector = new Vector2(disappearVectorX, disappearVectorY);
            tele.enabled = enabled;
            tele.teleportOffset = new Vector2(offsetX, offsetY);

            return parent;
        }
    }

    /// <summary>
    /// Stores the peg prefab by name. With no prefab the name stays null, and CreateInstance then
    /// leaves the rebuilt component's pegPrefab unassigned.
    /// </summary>
    [Serializable]
    public class RotatingPegCircleData : Component
    {
        public string prefab;
        public int numPegs;
        public float radius;
        public float rotateSpeed;

        public RotatingPegCircleData(RotatingPegCircle c) {
            componentType = componentTypesMap[ComponentType.RotatingPegCircle];
            if (c.pegPrefab != null)
                prefab = c.pegPrefab.name;
            numPegs = c.numPegs;
            radius = c.radius;
            rotateSpeed = c.rotateSpeed;
            enabled = c.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            RotatingPegCircle rot = parent.gameObject.AddComponent<RotatingPegCircle>();

            if (prefab != null)
            {
                AssetReference ar = new AssetReference(prefab);
                PegLayoutLoader.CheckAndSavePegboardAsset(ar);
                // The recorded name is the addressable key; the lookup relies on the call above
                // having cached the asset under that key's string.
                rot.pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[ar.RuntimeKey.ToString()];
            }
            rot.numPegs = numPegs;
            rot.radius = radius;
            rot.rotateSpeed = rotateSpeed;
            rot.enabled = enabled;

            return parent;
        }
    }

    /// <summary>
    /// Becomes a prefab record because ScanForPegComponents tests FireworkMovement first. Rebuild
    /// instantiates the Firework asset and copies the toggle interval.
    /// </summary>
    [Serializable]
    public class FireworkMovementData : Component
    {
        public static AssetReference FireworkAssetRef = new AssetReference("Firework");
        public float timeBetweenToggle;

        public FireworkMovementData(FireworkMovement c) {
            componentType = componentTypesMap[ComponentType.FireworkMovement];
            timeBetweenToggle = c.timeBetweenToggle;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegLayoutLoader.CheckAndSavePegboardAsset(FireworkAssetRef);
            GameObject pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[FireworkAssetRef.RuntimeKey.ToString()];

            Vector3 pos = new Vector3(td.posX, td.posY);
            Vector3 scale = new Vector3(td.scaleX, td.scaleY);

            GameObject peg = GameObject.Instantiate(pegPrefab, pos, Quaternion.identity, parent);
            peg.transform.localScale = scale;
            peg.transform.name = td.name;
            peg.SetActive(td.enabled);

            FireworkMovement movement = peg.GetComponent<FireworkMovement>();
            movement.timeBetweenToggle = timeBetweenToggle;

            return peg.transform;
        }
    }

    /// <summary>
    /// Carries the runner count and enabled flag onto a newly added FlickeringPegLoopCreator.
    /// </summary>
    [Serializable]
    public class FlickeringPegLoopCreatorData : Component
    {
        public int numRunners;
        public FlickeringPegLoopCreatorData(FlickeringPegLoopCreator c) {
            componentType = componentTypesMap[ComponentType.FlickeringPegLoopCreator];
            numRunners = c.numRunners;
            enabled = c.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            FlickeringPegLoopCreator pegLoop = parent.gameObject.AddComponent<FlickeringPegLoopCreator>();
            pegLoop.numRunners = numRunners;
            pegLoop.enabled = enabled;

            return parent;
        }
    }

    /// <summary>
    /// Hazard record placed in td.prefab by ScanForPegHazards. Rebuild instantiates the BlackHole
    /// asset and restores gravity range and strength.
    /// </summary>
    [Serializable]
    public class PegboardBlackHoleData : Component
    {
        public static AssetReference AssetRef = new AssetReference("BlackHole");

        public float gravityRange;
        public float gravityStrength;

        public PegboardBlackHoleData(PegboardBlackHole c) {
            componentType = componentTypesMap[ComponentType.PegboardBlackHole];
            gravityRange = c.gravityRange;
            gravityStrength = c.gravityStrength;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegLayoutLoader.CheckAndSavePegboardAsset(AssetRef);
            GameObject pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[AssetRef.RuntimeKey.ToString()];

            Vector3 pos = new Vector3(td.posX, td.posY);
            Vector3 scale = new Vector3(td.scaleX, td.scaleY);

            GameObject blackHole = GameObject.Instantiate(pegPrefab, pos, Quaternion.identity, parent);
            blackHole.transform.localScale = scale;
            blackHole.transform.name = td.name;
            blackHole.SetActive(td.enabled);

            PegboardBlackHole blackHoleComponent = blackHole.GetComponent<PegboardBlackHole>();
            blackHoleComponent.gravityRange = gravityRange;
            blackHoleComponent.gravityStrength = gravityStrength;

            return blackHole.transform;
        }
    }

    /// <summary>
    /// No settings are captured. Rebuild instantiates the SapperSweeperField asset and returns the
    /// new grid's transform rather than parent.
    /// </summary>
    [Serializable]
    public class RandomObscuredPegGridData : Component
    {
        public static AssetReference AssetRef = new AssetReference("SapperSweeperField");

        public RandomObscuredPegGridData() {
            componentType = componentTypesMap[ComponentType.RandomObscuredPegGrid];
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegLayoutLoader.CheckAndSavePegboardAsset(AssetRef);
            GameObject prefab = (GameObject)PegLayoutLoader.pegboardAssets[AssetRef.RuntimeKey.ToString()];

            Vector3 pos = new Vector3(td.posX, td.posY);
            Vector3 scale = new Vector3(td.scaleX, td.scaleY);

            // parent.parent is used, so the grid becomes a sibling of the object this record was
            // attached to. parent must therefore have a parent.
            GameObject grid = GameObject.Instantiate(prefab, pos, Quaternion.identity, parent.parent);
            grid.transform.localScale = scale;
            grid.transform.name = td.name;
            grid.SetActive(td.enabled);

            return grid.transform;
        }
    }

    /// <summary>
    /// Captures nothing from the Bouncer. Every rebuilt bouncer is an unmodified BouncerMines asset
    /// placed at the recorded position and scale.
    /// </summary>
    [Serializable]
    public class BouncerData : Component
    {
        public static AssetReference BouncerAssetRef = new AssetReference("BouncerMines");

        public BouncerData(Bouncer c) {
            componentType = componentTypesMap[ComponentType.Bouncer];
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegLayoutLoader.CheckAndSavePegboardAsset(BouncerAssetRef);
            GameObject rawBouncerData = (GameObject) PegLayoutLoader.pegboardAssets[BouncerAssetRef.RuntimeKey.ToString()];

            Vector3 pos = new Vector3(td.posX, td.posY);
            Vector3 scale = new Vector3(td.scaleX, td.scaleY);

            GameObject bouncerMineLayout = GameObject.Instantiate(rawBouncerData, pos, Quaternion.identity, parent);
            bouncerMineLayout.transform.localScale = scale;
            bouncerMineLayout.transform.name = td.name;
            bouncerMineLayout.SetActive(td.enabled);

            return bouncerMineLayout.transform;
        }
    }

    /// <summary>
    /// Stores the bounce scale's x and y and the coin override. The scale is rebuilt as a Vector3
    /// with z set to 0.
    /// </summary>
    [Serializable]
    public class BouncerPegData : Component
    {
        public static AssetReference BouncerPegAssetRef = new AssetReference("LargeBouncerPeg");

        public float bounceScaleX;
        public float bounceScaleY;
        public int numCoinOverride;
        
        public BouncerPegData(BouncerPeg c)
        {
            componentType = componentTypesMap[ComponentType.BouncerPeg];
            bounceScaleX = c._bounceScale.x;
            bounceScaleY = c._bounceScale.y;
            numCoinOverride = c.numCoinOverride;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegLayoutLoader.CheckAndSavePegboardAsset(BouncerPegAssetRef);
            GameObject rawBouncerData = (GameObject) PegLayoutLoader.pegboardAssets[BouncerPegAssetRef.RuntimeKey.ToString()];

            Vector3 pos = new Vector3(td.posX, td.posY);
            Vector3 scale = new Vector3(td.scaleX, td.scaleY);

            GameObject bouncerMineLayout = GameObject.Instantiate(rawBouncerData, pos, Quaternion.identity, parent);
            bouncerMineLayout.transform.localScale = scale;
            bouncerMineLayout.transform.name = td.name;
            bouncerMineLayout.SetActive(td.enabled);

            BouncerPeg bouncerPegMineSetup = bouncerMineLayout.GetComponent<BouncerPeg>();
            bouncerPegMineSetup._bounceScale = new Vector3(bounceScaleX, bounceScaleY);
            bouncerPegMineSetup.numCoinOverride = numCoinOverride;

            return bouncerMineLayout.transform;
        }
    }
    
    /// <summary>
    /// Copies every simulation setting field by field, including grid origin and maximum grid size
    /// as separate x and y values. The peg prefab is stored by name and resolved through the asset
    /// cache only when a name was recorded.
    /// </summary>
    [Serializable]
    public class DragonPegLayoutSimData : Component
    {
        public int totalPegCountAvg;
        public int totalPegCountVariance;
        public int simulationFrames;
        public float gridBottomLeftX;
        public float gridBottomLeftY;
        public int gridMaxSizeX;
        public int gridMaxSizeY;
        public float distanceBetweenPegs;
        public int extraSpawnsForPerGuaranteedSpawner;
        public int spawnAmountVarience;

        // Extra spawners
        public int minExtraSpawners;
        public int maxExtraSpawners;
        public int minSpawerX;
        public int maxSpawerX;
        public int minXDistanceBetweenSpawners;
        public int minXDistanceFromGuarenteedSpawners;
        public int minSpawnerFramesPerSpawn;
        public int maxSpawnerFramesPerSpawn;
        public string pegPrefab;
        
        public DragonPegLayoutSimData(DragonPegLayoutSimulation c)
        {
            componentType = componentTypesMap[ComponentType.DragonPegLayoutSimulator];
            totalPegCountAvg = c.totalPegCountAvg;
            totalPegCountVariance = c.totalPegCountVarience;
            simulationFrames = c.simulationFrames;
            gridBottomLeftX = c.gridBottomLeft.x;
            gridBottomLeftY = c.gridBottomLeft.y;
            gridMaxSizeX = c.gridMaxSize.x;
            gridMaxSizeY = c.gridMaxSize.y;
            distanceBetweenPegs = c.distanceBetweenPegs;
            extraSpawnsForPerGuaranteedSpawner = c.extraSpawnsForPerGuarenteedSpawner;
            spawnAmountVarience = c.spawnAmountVarience;
            minExtraSpawners = c.minExtraSpawners;
            maxExtraSpawners = c.maxExtraSpawners;
            minSpawerX = c.minSpawerX;
            maxSpawerX = c.maxSpawerX;
            minXDistanceBetweenSpawners = c.minXDistanceBetweenSpawners;
            minXDistanceFromGuarenteedSpawners = c.minXDistanceFromGuarenteedSpawners;
            minSpawnerFramesPerSpawn = c.minSpawnerFramesPerSpawn;
            maxSpawnerFramesPerSpawn = c.maxSpawnerFramesPerSpawn;
            if(c.pegPrefab != null)
                pegPrefab = c.pegPrefab.name;
            enabled = c.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            DragonPegLayoutSimulation psim = parent.gameObject.AddComponent<DragonPegLayoutSimulation>();
            psim.totalPegCountAvg = totalPegCountAvg;
            psim.totalPegCountVarience = totalPegCountVariance;
            psim.simulationFrames = simulationFrames;
            psim.gridBottomLeft = new Vector2(gridBottomLeftX, gridBottomLeftY);
            // Rebuilt as a Vector2Int, matching the int fields it was split into.
            psim.gridMaxSize = new Vector2Int(gridMaxSizeX, gridMaxSizeY);
            psim.distanceBetweenPegs = distanceBetweenPegs;
            psim.extraSpawnsForPerGuarenteedSpawner = extraSpawnsForPerGuaranteedSpawner;
            psim.spawnAmountVarience = spawnAmountVarience;
            psim.minExtraSpawners = minExtraSpawners;
            psim.maxExtraSpawners = maxExtraSpawners;
            psim.minSpawerX = minSpawerX;
            psim.maxSpawerX = maxSpawerX;
            psim.minXDistanceBetweenSpawners = minXDistanceBetweenSpawners;
            psim.minXDistanceFromGuarenteedSpawners = minXDistanceFromGuarenteedSpawners;
            psim.minSpawnerFramesPerSpawn = minSpawnerFramesPerSpawn;
            psim.maxSpawnerFramesPerSpawn = maxSpawnerFramesPerSpawn;
            if (pegPrefab != null)
            {
                AssetReference ar = new AssetReference(pegPrefab);
                PegLayoutLoader.CheckAndSavePegboardAsset(ar);
                psim.pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[ar.RuntimeKey.ToString()];
            }

            psim.enabled = enabled;

            return parent;
        }
    }

    /// <summary>
    /// edgeMoveSpeed holds the value of the component's edgeMoveTime and is written back to
    /// edgeMoveTime.
    /// </summary>
    [Serializable]
    public class PegSquareMovementData : Component
    {
        public int startingCorner;
        public float oppositeCornerOffsetX;
        public float oppositeCornerOffsetY;
        public float edgeMoveSpeed;
        public float cornerDelay;

        public PegSquareMovementData(PegSquareMovement p)
        {
            componentType = componentTypesMap[ComponentType.PegSquareMovement];
            startingCorner = p.startingCorner;
            oppositeCornerOffsetX = p.oppositeCornerOffset.x;
            oppositeCornerOffsetY = p.oppositeCornerOffset.y;
            edgeMoveSpeed = p.edgeMoveTime;
            cornerDelay = p.cornerDelay;
            enabled = p.enabled;
        }

        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegSquareMovement s = parent.gameObject.AddComponent<PegSquareMovement>();
            s.startingCorner = startingCorner;
            s.oppositeCornerOffset = new Vector2(oppositeCornerOffsetX, oppositeCornerOffsetY);
            // Only a positive time overrides the component default; a recorded 0 or negative value
            // leaves the default in place.
            if (edgeMoveSpeed > 0f)
                s.edgeMoveTime = edgeMoveSpeed;
            s.cornerDelay = cornerDelay;
            // A kinematic Rigidbody2D is moved by code rather than by physics forces.
            Rigidbody2D rb = parent.gameObject.AddComponent<Rigidbody2D>();
            rb.isKinematic = true;

            // check for a mover parent
            PegSquareMovementManager mover = parent.parent.gameObject.GetComponent<PegSquareMovementManager>();

            // The manager lives on the parent of the object being set up, so parent.parent must
            // exist. The first mover under a given parent creates the manager, and every later
            // sibling registers with that same instance. Example: three movers under one group
            // share one manager holding three entries.
            if (mover == null)
            {
                // make it and add it
                parent.parent.gameObject.AddComponent<PegSquareMovementManager>().AddPegMover(s);
            }
            else
            {
                // add it
                mover.AddPegMover(s);
            }

            // enabled is applied after registration, so a disabled mover is still registered with
            // its manager.
            s.enabled = enabled;

            return parent;
        }
    }
    
    /// <summary>
    /// Stores the initial peg as its GameObject name and turns that name back into a reference in
    /// DoPostProcessAction, after the pegs have been rebuilt.
    /// </summary>
    [Serializable]
    public class RefreshingRevealsPegsData : Component, IPostProcessAction {
        public int pegsRevealedPerRefresh;
        public string initialPegName;
        /// <summary>
        /// Filled by CreateInstance; DoPostProcessAction dereferences it, so CreateInstance must
        /// run on this record first.
        /// </summary>
        private RefreshingRevealsPegsBehaviour _componentInstance;
        
        public RefreshingRevealsPegsData(RefreshingRevealsPegsBehaviour c)
        {
            pegsRevealedPerRefresh = c.pegsRevealedPerRefresh;
            initialPegName = c.initialPeg.gameObject.name;
        }
        
        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            RefreshingRevealsPegsBehaviour b = parent.gameObject.AddComponent<RefreshingRevealsPegsBehaviour>();
            b.pegsRevealedPerRefresh = pegsRevealedPerRefresh;
            b.initialPegName = initialPegName;
            _componentInstance = b;
            return parent;
        }

        public void DoPostProcessAction(Transform root)
        {
            // Searches every active Peg under root. The loop does not stop at a match, so when
            // several pegs share the name the last one found wins. With no match, initialPeg is
            // left unassigned.
            Peg[] pegs = root.GetComponentsInChildren<Peg>();
            foreach (Peg p in pegs) {
                if (p.gameObject.name == initialPegName) {
                    _componentInstance.initialPeg = p;
                }
            }
        }
    }

    /// <summary>
    /// Stores only the prefab name. The rebuilt PegLocation gets its pegPrefab from the asset cache
    /// under that name.
    /// </summary>
    [Serializable]
    public class PegLocationData : Component {
        public string prefabName;
        public PegLocationData(PegLocation c) {
            prefabName = c.pegPrefab.name;
        }
        
        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PegLocation peg = parent.gameObject.AddComponent<PegLocation>();
            AssetReference ar = new AssetReference(prefabName);
            PegLayoutLoader.CheckAndSavePegboardAsset(ar);
            peg.pegPrefab = (GameObject)PegLayoutLoader.pegboardAssets[ar.RuntimeKey.ToString()];
            
            return parent;
        }
    }

    /// <summary>
    /// Captures the painting slot index and the section collider's size and offset. Rebuild adds a
    /// new BoxCollider2D, makes it a trigger and links it to the section. The rebuilt collider is a
    /// trigger whatever the captured collider's setting was.
    /// </summary>
    [Serializable]
    public class PaintingBoardSectionData : Component {
        public int indexNumber;
        public Vector2 boxColliderSize;
        public Vector2 boxColliderOffset;
        
        public PaintingBoardSectionData(PaintingBoardSection c) {
            indexNumber = c.forPaintingInSlotNumber;
            boxColliderSize = c.sectionCollider.size;
            boxColliderOffset = c.sectionCollider.offset;
        }
        
        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            PaintingBoardSection section = parent.gameObject.AddComponent<PaintingBoardSection>();
            BoxCollider2D boxColliderSection = parent.gameObject.AddComponent<BoxCollider2D>();
            section.forPaintingInSlotNumber = indexNumber;
            section.sectionCollider = boxColliderSection;
            boxColliderSection.isTrigger = true;
            boxColliderSection.size = boxColliderSize;
            boxColliderSection.offset = boxColliderOffset;
            return parent;
        }
    }

    /// <summary>
    /// Stores the two alternate boards by name and resolves them in DoPostProcessAction;
    /// CreateInstance only adds the component.
    /// </summary>
    [Serializable]
    public class PegLayoutAlternatorData : Component, IPostProcessAction {
        public string pegboardAName;
        public string pegboardBName;
        
        private PegLayoutAlternator instance;
        
        public PegLayoutAlternatorData(PegLayoutAlternator c) {
            pegboardAName = c._pegboardA.name;
            pegboardBName = c._pegboardB.name;
        }
        
        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            instance = parent.gameObject.AddComponent<PegLayoutAlternator>();
            return parent;
        }

        /// <summary>
        /// Only root's direct children are compared, so both boards must sit directly under root. A
        /// name matching A is never also tested against B, so if both names are equal only
        /// _pegboardA is set. The loop returns once both are found, and a board not found leaves
        /// its field unassigned without an error.
        /// </summary>
        public void DoPostProcessAction(Transform root)
        {
            if (instance == null) {
                Debug.LogError("Couldn't find the PegLayoutAlternator in our list of objects");
                return;
            }
            
            bool foundA = false;
            bool foundB = false;
            foreach (Transform t in root) {
                if (t.name == pegboardAName) {
                    instance._pegboardA = t.gameObject;
                    foundA = true;
                } else if (t.name == pegboardBName) {
                    instance._pegboardB = t.gameObject;
                    foundB = true;
                }

                if (foundA && foundB) {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Marker record with no settings; rebuild only adds a PegSpawnPosition to the object.
    /// </summary>
    [Serializable]
    public class PegSpawnPositionData : Component {
        public PegSpawnPositionData() {  }
        public override Transform CreateInstance(TransformData td, Transform parent)
        {
            parent.gameObject.AddComponent<PegSpawnPosition>();
            return parent;
        }
    }
}
