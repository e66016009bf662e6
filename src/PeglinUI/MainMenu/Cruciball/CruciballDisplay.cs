/*
 * Shows a cruciball level: slice images before the level index become opaque white, the rest fully
 * transparent, and the number display is given the same level on each loop pass.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.MainMenu.Cruciball
{
    public class CruciballDisplay : MonoBehaviour
    {
        public Image[] cruciballSlices;

        public CruciballNumberDisplayManager numberDisplay;
        
        public void Initialize(int cruciballLevel)
        {

            for (int i = 0; i < cruciballSlices.Length; i++)
            {
                float alpha = i < cruciballLevel ? 1 : 0;
                cruciballSlices[i].color = new Color(1, 1, 1, alpha);
                
                numberDisplay.UpdateDisplay(cruciballLevel);
            }
        }
    }
}
