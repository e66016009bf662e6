/*
 * Clears DOTween tweens, then lets the map controller resume after battle.
 */
using DG.Tweening;
using Map;
using UnityEngine;

public class LoadEndScenes : MonoBehaviour
{
    public void LoadWinScene()
    {
        DOTween.Clear(false);
        FindObjectOfType<MapController>().ProceedAfterBattle();
    }
}
