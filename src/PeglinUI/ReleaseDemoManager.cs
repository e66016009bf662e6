/*
 * Toggles a static demo-mode flag with F7, or by holding DeckButton and pressing Speedup on player
 * 0. While the flag is on, the hideInDemo objects are hidden, and each toggle raises
 * ReleaseDemoToggled. Because the flag is static, it carries over to new instances, and Start
 * reapplies it to that instance's objects.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

namespace PeglinUI
{
    public class ReleaseDemoManager : MonoBehaviour
    {
        public static Action ReleaseDemoToggled;
        public static bool ReleaseDemoActive = false;
        
        public List<GameObject> hideInDemo;
        
        private Player _player;
        private void Start()
        {
            _player = ReInput.players.GetPlayer( 0 );
            ToggleReleaseDemo(ReleaseDemoActive);
        }

        void Update()
    	{
    		// DeckButton must be held while Speedup is pressed this frame, so the combo fires once
    		// per Speedup press rather than every frame.
    		if( Input.GetKeyDown(KeyCode.F7) || (( _player.GetButton( "DeckButton" ) && _player.GetButtonDown( "Speedup" ))))
    		{
    			ReleaseDemoActive = !ReleaseDemoActive;
    			ToggleReleaseDemo(ReleaseDemoActive);
    			ReleaseDemoToggled?.Invoke();
                
    			Debug.Log("Debug mode toggled: " + ReleaseDemoActive);
    		}
    	}
    	
        private void ToggleReleaseDemo(bool demoModeActive)
        {
            // A null or empty list is skipped. Listed objects are active exactly when demo mode is
            // off.
            if (hideInDemo != null)
            {
                if (hideInDemo.Count > 0)
                {
                    foreach (var obj in hideInDemo)
                    {
                        obj.SetActive( !demoModeActive );
                    }
                }
            }
        }
    }
}
