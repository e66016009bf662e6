/*
 * Fills one row of the run history list from a RunStats record and, when the row is clicked,
 * passes that run to the shared details panel. It also tells the parent list which row opened the
 * details, so selection can return to that row later.
 */
using System.Globalization;
using ClassSystem;
using I2.Loc;
using Loading;
using PeglinUI.MainMenu.Cruciball;
using PeglinUI.RunSummary;
using Stats;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.Encirclepedia
{
    public class RunSummaryLine : MonoBehaviour
    {
        public TextMeshProUGUI headerText;
        public TextMeshProUGUI dateTimeText;
        public TextMeshProUGUI customGameText;
        public Image classImage;
        public CruciballDisplay cruciballDisplay;

        public SeedDisplay seedDisplay;

        private RunStatisticsDetails _details;
        private RunStats _stats;
        private RunSummaryList _parent;
        
        public void Initialize(RunStats stats, ClassInfo classInfo, RunStatisticsDetails details, RunSummaryList parent)
        {
            // The header reads as the localized class name, a spaced dash, then the localized win
            // or loss label.
            var result = stats.hasWon
                ? LocalizationManager.GetTranslation("Menu/RunSummary/win_label")
                : LocalizationManager.GetTranslation("Menu/RunSummary/loss_label");
            headerText.text = LocalizationManager.GetTranslation(classInfo.classNameLocKey) + " - " + result;
            // The end date is formatted with the player's current culture.
            dateTimeText.text = stats.endDate.ToString(CultureInfo.CurrentCulture);
            customGameText.gameObject.SetActive(stats.isCustomRun);
            classImage.sprite = classInfo.classSprite;
            // A cruciball level of 0 or below hides the cruciball display instead of initializing
            // it.
            if (stats.cruciballLevel > 0)
            {
                cruciballDisplay.Initialize(stats.cruciballLevel);
            }
            else
            {
                cruciballDisplay.gameObject.SetActive(false);
            }

            _details = details;
            _stats = stats;
            // The row's button becomes interactable only once its data is set.
            GetComponentInChildren<Button>().interactable = true;
            _parent = parent;
        }

        public void ShowLineDetails()
        {
            // The parent is told first, so MoveCameraBack can later reselect this row.
            _parent.SetPreviouslySelected(this);
            _details.Initialize(_stats);
        }
    }
}
