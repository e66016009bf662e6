/*
 * Each time the object is enabled, turns on either the victory screen with the current class's
 * silhouette or, after a loss, the background for the map scene in battleVictorySceneOverride.
 */
using System.Collections.Generic;
using Cruciball;
using Loading;
using UnityEngine;

namespace PeglinUI.RunSummary
{
    public class WinLoseImage : MonoBehaviour
    {
        public CruciballManager cruciballManager;
        public GameObject winScreen;
        public GameObject[] classImages;
        public GameObject loseScreenForest;
        public GameObject loseScreenCastle;
        public GameObject loseScreenMines;
        private Dictionary<PeglinSceneLoader.Scene, GameObject> mapNamesDict;

        private void OnEnable()
        {
            // The map is rebuilt on each enable from the lose-screen objects; scenes that are not
            // in it show no lose background.
            mapNamesDict = new ()
            {
                { PeglinSceneLoader.Scene.FOREST_MAP, loseScreenForest },
                { PeglinSceneLoader.Scene.CASTLE_MAP, loseScreenCastle },
                { PeglinSceneLoader.Scene.MINES_MAP, loseScreenMines },
            };

            winScreen.SetActive(cruciballManager.VictoryThisRun);
            if(cruciballManager.VictoryThisRun)
            {
                // The integer value of the class enum indexes classImages, so their orders must
                // match; an index past the end only logs an error and shows no silhouette.
                if(classImages.Length <= (int) cruciballManager.currentClass)
                {
                    Debug.LogError("Missing win silhouette for current class");
                }
                else
                {
                    classImages[(int) cruciballManager.currentClass].SetActive(true);
                }
                return;
            }
            if(!cruciballManager.VictoryThisRun && mapNamesDict.TryGetValue(StaticGameData.battleVictorySceneOverride, out var image))
            {
                image.SetActive(true);
            }
        }
    }
}
