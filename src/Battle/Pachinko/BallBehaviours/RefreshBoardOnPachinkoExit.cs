/*
 * Resets the battle board when RequestRefresh is called. If no BattleController was found at
 * Awake, it falls back to the main-menu board reset.
 */
using PeglinUI.MainMenu;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class RefreshBoardOnPachinkoExit : MonoBehaviour
    {
        private BattleController _battleController;
        private PachinkoBall _pachinkoBall;

        private void Awake()
        {
            _battleController = FindObjectOfType<BattleController>();
        }

        public void RequestRefresh()
        {
            if (_battleController != null)
            {
                _battleController.ResetField();
            }
            else
            {
                MainMenuRandomOrbDrop.RequestBoardReset?.Invoke();
            }
        }
    }
}
