// The run configuration's class info (UpdateCharacterInfo): the selected class's name on its scroll, its
// description and starting relic; for a class not yet unlocked, how to unlock it beside its silhouette.
using PeglinUI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The class info beside the character select. It sits in the run config, which opens only after the
        /// characters have spawned (its OnEnable reads the selected one), and follows each change of class.
        /// </summary>
        private static void ClassInfoPanel(Transform panel, CharacterSelectController select)
        {
            var info = Inactive<UpdateCharacterInfo>("ClassInfo", panel);
            info.characterSelectController = select;
            info.classNameScroll = Ui<Image>("ClassNameScroll", info.transform);
            info.classNameText = Ui<TextMeshProUGUI>("ClassName", info.classNameScroll.transform);
            info.unlockedDetails = Panel("ClassUnlockedDetails", info.transform);
            info.classDescriptionText = Ui<TextMeshProUGUI>("ClassDescription", info.unlockedDetails.transform);
            info.startingRelicPanel = Panel("ClassRelicPanel", info.transform);
            info.classRelicIcon = Ui<Image>("ClassRelicIcon", info.startingRelicPanel.transform);
            info.classRelicNameText = Ui<TextMeshProUGUI>("ClassRelicName", info.startingRelicPanel.transform);
            info.classRelicDescriptonText = Ui<TextMeshProUGUI>("ClassRelicDescription", info.startingRelicPanel.transform);
            info.lockedDetails = Panel("ClassLockedDetails", info.transform);
            info.classLockedDescriptionText = Ui<TextMeshProUGUI>("ClassUnlockMethod", info.lockedDetails.transform);
            info.classSilhouette = Ui<Image>("ClassSilhouette", info.lockedDetails.transform);
            info.gameObject.SetActive(true);
        }
    }
}
