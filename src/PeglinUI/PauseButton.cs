/*
 * Makes the attached Button toggle the pause menu: it resumes when PauseMenu.Paused is set, and
 * pauses otherwise. The Button and the scene's PauseMenu are looked up on the first enable and
 * cached. The click listener is added on each enable and removed on disable.
 */
using PeglinUI;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    public class PauseButton : MonoBehaviour
    {
        private Button _button;
        private PauseMenu _pauseMenu;

        void OnEnable()
        {
            if( _button == null )
            {
                _button = GetComponent<Button>();    
            }

            if (_pauseMenu == null)
            {
                _pauseMenu = FindObjectOfType<PauseMenu>();
            }


            _button.onClick.AddListener(Pause);
        }

        private void OnDisable()
        {
            // Guarded because OnDisable can run on an object whose OnEnable never cached the
            // button.
            if( _button != null )
            {
                _button.onClick.RemoveListener(Pause);
            }
        }
        
        private void Pause()
        {
            if (PauseMenu.Paused)
            {
                _pauseMenu.Resume();
            }
            else
            {
                _pauseMenu.Pause();
            }

        }
    }
}
