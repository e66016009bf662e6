/*
 * Makes a two-panel catalog work like tabs for controller and keyboard players. The tab-left and
 * tab-right actions of Rewired player 0 move EventSystem selection between the panels, and each
 * panel keeps the object it last stored so that tabbing back reselects it. OnEnable selects the
 * left panel object, then runs InputTypeChanged. On the first run with non-pointer input, that
 * call jumps to the right panel. The two prompt images show which way the player can tab, and
 * pointer input hides both.
 */
using DevionGames.UIWidgets;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PeglinUI.ControllerSupport 
{
	public class CatalogManageSelection : MonoBehaviour 
	{
		#region FIELDS

		[Header("Scene Refs")]
		public GameObject leftPanel;
		public GameObject rightPanel;

		public GameObject leftPanelButtonImage;
		public GameObject rightPanelButtonImage;

		/// <summary>
		/// Null means no panel has been chosen since the last enable. InputTypeChanged relies on
		/// that to pick the starting panel.
		/// </summary>
		GameObject _selectedPanel;
		GameObject _selectedGameObjectLeftPanel;
		GameObject _selectedGameObjectRightPanel;
		Player _player;
		#endregion
		
		#region Unity Methods
		void OnEnable()
		{
			if (_player == null)
			{
				_player = ReInput.players.GetPlayer(0);
			}
			EventSystem.current.SetSelectedGameObject(leftPanel);
			ControllerInputManager.OnInputTypeChanged += InputTypeChanged;
			InputTypeChanged();
		}

		void OnDisable()
		{
			_selectedPanel = null;
			ControllerInputManager.OnInputTypeChanged -= InputTypeChanged;
		}

		void Update()
		{
			if (ControllerInputManager.IsPointerBased)
			{
				return;
			}

			if (_player.GetButtonDown("CatalogPanelTabRight"))
			{
				// Store the left panel's container object before leaving, so SetSelectedPanel can
				// reselect it when the player tabs back left.
				_selectedGameObjectLeftPanel = leftPanel.GetComponent<SelectableObjectContainer>().selectableObject;
				SetSelectedPanel(rightPanel, ref _selectedGameObjectRightPanel);
				rightPanelButtonImage.SetActive(false);
				leftPanelButtonImage.SetActive(true);
				// Returning here keeps one frame from handling both tab directions.
				return;

			}

			if (_player.GetButtonDown("CatalogPanelTabLeft"))
			{
				_selectedGameObjectRightPanel = rightPanel.GetComponent<SelectableObjectContainer>().selectableObject;
				SetSelectedPanel(leftPanel, ref _selectedGameObjectLeftPanel);
				rightPanelButtonImage.SetActive(true);
				leftPanelButtonImage.SetActive(false);
			}
			
		}
		#endregion

		#region Private Methods

		void SetSelectedPanel(GameObject panel, ref GameObject panelSelectedGameObject)
		{
			_selectedPanel = panel;
			// On the first visit to a panel, it falls back to the container's object and remembers
			// it. Later visits reselect the stored object.
			if (panelSelectedGameObject == null)
			{
				GameObject selectedFirst = panel.GetComponent<SelectableObjectContainer>().selectableObject;
				EventSystem.current.SetSelectedGameObject(selectedFirst);
				panelSelectedGameObject = selectedFirst;
			}
			else
			{
				EventSystem.current.SetSelectedGameObject(panelSelectedGameObject);
			}
		}

		void InputTypeChanged()
		{
			if (ControllerInputManager.IsPointerBased)
			{
				leftPanelButtonImage.SetActive(false);
				rightPanelButtonImage.SetActive(false);
			}
			else
			{
				if (_selectedPanel == null)
				{
					rightPanelButtonImage.SetActive(false);
					leftPanelButtonImage.SetActive(true);
					SetSelectedPanel(rightPanel, ref _selectedGameObjectRightPanel);
				}
				else
				{
					// Each prompt points to the other panel: when the right panel is active, the
					// left prompt shows.
					leftPanelButtonImage.SetActive(_selectedPanel == rightPanel);
					rightPanelButtonImage.SetActive(_selectedPanel == leftPanel);
				}
			}
		}
		
		#endregion
	}
}
