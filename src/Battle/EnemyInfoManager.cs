/*
 * Builds a scroll that previews upcoming enemy spawns. Initialize flattens every wave into spawns
 * sorted by turn, shows icons for up to _maxPreviewCount of them and rolls the scroll open. Each
 * PopSpawn rolls the scroll up. When that tween ends, FinishPop destroys the oldest icons, refills
 * the queue from the sorted list and rolls the scroll down again. _lastEnemyPreviewedIndex marks
 * the last spawn given an icon, and a "+N" label counts the spawns after it.
 */
using System.Collections.Generic;
using System.Linq;
using Battle.Enemies;
using Battle.Pachinko;
using DG.Tweening;
using Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Battle {
public class EnemyInfoManager : MonoBehaviour {

    [Header("Scene Elements")]
    [SerializeField]
    private EnemyInfoElement _enemyInfoElementPrefab;
    [SerializeField]
    private TMP_Text _moreUpcomingEnemiesIndicator;
    [SerializeField]
    private Transform _enemyInfoContainer;

    [Header("ScrollPieces")]
    public Animator _scrollAnim;
    public Mask _mask;
    
    /// <summary>
    /// Hashed once so SetTrigger skips the string lookup on every call.
    /// </summary>
    private static readonly int RollUp = Animator.StringToHash("RollUp");
    private static readonly int RollDown = Animator.StringToHash("RollDown");

    [Header("Scroll Mask Values")]
    public float _maskMinHeight = 1.3f;
    public float _maskFullHeight = 6.195f;
    public float _maskHideTime = 0.25f;
    public float _maskDisplayTime = 0.65f;

    [Header("Other")]
    [SerializeField]
    private int _maxPreviewCount = 10;

    private List<Spawn> _upcomingSpawns = new();
    private Queue<EnemyInfoElement> _enemyInfoElements = new();
    private int _lastEnemyPreviewedIndex;
    /// <summary>
    /// Counts the pops requested while the roll-up runs, so one FinishPop removes them all.
    /// </summary>
    private int _numToPop;

    public void Initialize(Data.WaveGroup[] waveGroups) {
        List<Spawn> spawns = new List<Spawn>();
        foreach (Data.WaveGroup waveGroup in waveGroups) {
            foreach (var waveData in waveGroup.waveData) {
                var key = waveData.spawnData.enemyAssetReference.RuntimeKey;
                // Each wave entry becomes one spawn, using the Enemy component of the preloaded
                // prefab whose key matches the asset's runtime key.
                spawns.Add(new Spawn(waveData.turnNumber, AssetLoading.Instance.EnemyPrefabs[key.ToString()].GetComponent<Enemy>()));
            }
        }

        // OrderBy is stable, so spawns on the same turn keep their wave order.
        _upcomingSpawns = spawns.OrderBy(s => s.turnNumber).ToList();

        if (_moreUpcomingEnemiesIndicator == null) {
            Debug.LogError("Missing assignment for MoreUpcomingEnemiesIndicator");
        }

        if (_upcomingSpawns.Count > 0) {
            RevealScroll();
            CreateEnemyImages();
        }
        UpdateMoreUpcomingEnemiesIndicator();
    }

    public void PopSpawn() {
        if (_upcomingSpawns.Count == 0) return;
        
        _numToPop++;
        // Later pops only raise the count and let the running tween's FinishPop handle them.
        if (_numToPop > 1) return;

        // Stops any running reveal tween so two size tweens never act on the mask at once.
        _mask.rectTransform.DOKill();
        
        _scrollAnim.SetTrigger(RollUp);
        Vector2 size = _mask.rectTransform.sizeDelta;
        size.y = _maskMinHeight;
        _mask.rectTransform.DOSizeDelta(size, _maskHideTime).onComplete += FinishPop;
    }

    private void FinishPop() {
        // Takes icons from the front of the queue, the earliest created; Dequeue on an empty queue
        // throws.
        for (int i = 0; i < _numToPop; i++) {
            Destroy(_enemyInfoElements.Dequeue().gameObject);
        }
        _numToPop = 0;
        
        UpdatePreviewAndReveal();
    }

    private void UpdatePreviewAndReveal() {
        // Adds one new icon per popped icon, up to the preview limit.
        if (_upcomingSpawns.Count - 1 > _lastEnemyPreviewedIndex) {
            // With 15 spawns and a limit of 10, icons cover indices 0 to 9; popping 2 leaves 8, so
            // indices 10 and 11 are added and the label reads +3.
            while (_enemyInfoElements.Count < _maxPreviewCount && _upcomingSpawns.Count - 1 > _lastEnemyPreviewedIndex) {
                _lastEnemyPreviewedIndex++;
                CreateEnemyInfoElement(_upcomingSpawns[_lastEnemyPreviewedIndex]);
            }
            UpdateMoreUpcomingEnemiesIndicator();
            RevealScroll();
        }
        else if (_enemyInfoElements.Count > 0) {
            // With nothing left to add, the scroll reopens only while icons remain.
            RevealScroll();
        }
    }

    private void RevealScroll() {
        _scrollAnim.SetTrigger(RollDown);
        Vector2 size = _mask.rectTransform.sizeDelta;
        size.y = _maskFullHeight;
        _mask.rectTransform.DOSizeDelta(size, _maskDisplayTime);
    }

    private void CreateEnemyImages() {
        // _lastEnemyPreviewedIndex ends at the smaller of the limit and the spawn count, minus
        // one.
        for (int i = 0; i < _maxPreviewCount && i < _upcomingSpawns.Count; i++) {
            var spawn = _upcomingSpawns[i];
            CreateEnemyInfoElement(spawn);
            
            _lastEnemyPreviewedIndex = i;
        }
    }
    
    private void UpdateMoreUpcomingEnemiesIndicator() {
        // For example, 12 spawns with index 9 gives 2.
        int remainingDisplayCount = _upcomingSpawns.Count - _lastEnemyPreviewedIndex - 1;
        if (_moreUpcomingEnemiesIndicator.gameObject.activeInHierarchy && remainingDisplayCount <= 0) {
            _moreUpcomingEnemiesIndicator.gameObject.SetActive(false);
            return;
        }
        
        _moreUpcomingEnemiesIndicator.gameObject.SetActive(true);
        _moreUpcomingEnemiesIndicator.text = "+" + remainingDisplayCount;
    }
    
    private void CreateEnemyInfoElement(Spawn spawn) {
        // Icons are parented in creation order, which matches the queue order FinishPop removes
        // them in.
        var go = Instantiate(_enemyInfoElementPrefab.gameObject, _enemyInfoContainer);
        EnemyInfoElement infoElement = go.GetComponent<EnemyInfoElement>();
        infoElement.SetEnemy(spawn.enemy);
        _enemyInfoElements.Enqueue(infoElement);
    }
}

/// <summary>
/// Pairs an enemy with the turn it appears on, for sorting and building icons.
/// </summary>
internal struct Spawn {
    public int turnNumber;
    public Battle.Enemies.Enemy enemy;
    public Spawn(int turnNumber, Battle.Enemies.Enemy enemy) {
        this.turnNumber = turnNumber;
        this.enemy = enemy;
    }
}
}
