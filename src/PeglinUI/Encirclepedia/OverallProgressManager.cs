/*
 * Shows run and win totals in the Encirclepedia, either across all classes or for one class chosen
 * from a row of tabs. Initialize builds one ClassTab per ClassInfo, and each tab reports its
 * clicks back through OnClassTabClicked. That method unfolds the chosen tab, folds the others and
 * switches the numbers. Clicking the selected tab again returns to the all-classes totals.
 */
using System.Collections.Generic;
using ClassSystem;
using I2.Loc;
using Peglin.ClassSystem;
using Saving;
using TMPro;
using UnityEngine;

namespace PeglinUI.Encirclepedia
{
    public class OverallProgressManager: MonoBehaviour
    {

        public ClassInfo[] classInfoList;

        public GameObject classTabPrefab;
        public Transform classTabParent;

        public TextMeshProUGUI winsText;
        public TextMeshProUGUI totalRunsText;
        public TextMeshProUGUI runsHeaderText;

        List<ClassTab> _classTabs;
        ClassTab _selectedTab;
 
        public void Initialize()
        {
            // Each call starts a new list and instantiates a full set of tabs under
            // classTabParent.
            _classTabs = new List<ClassTab>();
            foreach (var classInfo in classInfoList)
            {
                GameObject tab = Instantiate(classTabPrefab, classTabParent);
                var tabScript = tab.GetComponent<ClassTab>();
                tabScript.Initialize(classInfo, this);
                _classTabs.Add(tabScript);

            }
            
            PopulateFieldsDefault();         
        }

        public void OnClassTabClicked(ClassTab tab)
        {
            // Clicking the open tab a second time closes it, returns every tab to idle and shows
            // the all-classes totals.
            if (tab == _selectedTab)
            {
                foreach (var t in _classTabs)
                {
                    t.AnimateToIdle();
                }

                _selectedTab = null;
                PopulateFieldsDefault();
                return;
            }

            // Stored so a later click on this same tab is recognised as a toggle.
            _selectedTab = tab;
            tab.Unfold();
            PopulateFields(tab.character);
            foreach (var t in _classTabs)
            {
                if (t != tab)
                {
                    t.Fold();
                }
            }
        }

        public void PopulateFieldsDefault()
        {
            var totalRuns = PersistentPlayerData.Instance.PermanentStats.totalRuns;
            var totalWins = PersistentPlayerData.Instance.PermanentStats.totalWins;
            winsText.text = totalWins.ToString();
            totalRunsText.text = totalRuns.ToString();
            runsHeaderText.text = LocalizationManager.GetTranslation("Menu/Encirclepedia/all_classes_label");
        }

        void PopulateFields(Class tabCharacter)
        {
            // The Class enum value is the index into the per-class stat arrays and into
            // classInfoList, so classInfoList must follow Class order. For example, a class that
            // casts to 2 reads runsPerClass[2], winsPerClass[2] and classInfoList[2].
            int tabCharacterIndex = (int)tabCharacter;
            
            var totalRuns = PersistentPlayerData.Instance.PermanentStats.runsPerClass[tabCharacterIndex];
            var totalWins = PersistentPlayerData.Instance.PermanentStats.winsPerClass[tabCharacterIndex];
            winsText.text = totalWins.ToString();
            totalRunsText.text = totalRuns.ToString();
            runsHeaderText.text = LocalizationManager.GetTranslation(classInfoList[tabCharacterIndex].classNameLocKey);

        }
        
        
      
    }
}
