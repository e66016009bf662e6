/*
 * Shows one digit of the seed as a symbol that cycles through nine sprites. While this object is
 * the EventSystem selection, pushing the UIVertical axis beyond 0.05 steps the symbol once.
 * _inputLock blocks repeats until the axis returns to the dead zone or the selection moves.
 */
using PeglinUI.ControllerSupport;
using Rewired;
using Rewired.Integration.UnityUI;
using Seeding;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SeedSymbolPicker : MonoBehaviour
{
	public Image symbol;
	public GameObject selectedIndicator;

	public SeedSymbols seedSymbolsImageData;

	public int currentSeedSymbolIndex = 0;

	private bool _inputLock = false;
	private EventSystem _eventSystem;
	private Player _player;

	private void OnEnable()
	{
		if (_eventSystem == null)
		{
			_eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<RewiredEventSystem>();
		}

		if (_player == null)
		{
			_player = ReInput.players.GetPlayer(0);
		}
	}

	private void Update()
	{
		if (!ControllerInputManager.IsPointerBased)
		{
			// The indicator shows only for non-pointer input while this object is selected.
			selectedIndicator.SetActive(_eventSystem.currentSelectedGameObject == gameObject);
		}
		else
		{
			selectedIndicator.SetActive(false);
		}

		//select options with up/down input
		float yInput = _player.GetAxis("UIVertical");
		if (Mathf.Abs(yInput) > 0.05f && _eventSystem.currentSelectedGameObject == gameObject)
		{
			if (!_inputLock)
			{
				if (yInput > 0.05f)
				{
					IncrementSymbol();
				}
				else
				{
					DecrementSymbol();
				}

				_inputLock = true;
			}
		}
		else
		{
			_inputLock = false;
		}
	}

	public void SetSymbolIndex(int newIndex)
	{
		// No wrapping is applied here, so newIndex must already be a valid sprite index.
		currentSeedSymbolIndex = newIndex;
		symbol.sprite = seedSymbolsImageData.seedSymbols[currentSeedSymbolIndex];
	}

	public void IncrementSymbol()
	{
		currentSeedSymbolIndex++;
		// Wraps forward: 8 becomes 0.
		currentSeedSymbolIndex %= 9;
		symbol.sprite = seedSymbolsImageData.seedSymbols[currentSeedSymbolIndex];
	}

	public void DecrementSymbol()
	{
		// Adding eight modulo nine steps back one with wrapping: 0 becomes 8 and 3 becomes 2.
		currentSeedSymbolIndex+=8;
		currentSeedSymbolIndex %= 9;
		symbol.sprite = seedSymbolsImageData.seedSymbols[currentSeedSymbolIndex];
	}
}
