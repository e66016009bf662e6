/*
 * Copies the current run's seed to the system clipboard as the one-based digit string players see,
 * then plays this object's AudioSource. It also reports whether the pointer is over it, so
 * SeedDisplay can keep it visible.
 */
using Peglin.OdinSerializer.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

public class CopySeedButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool _mouseHovering = false;
    public bool mouseHovering => _mouseHovering;

    public SeedDisplay seedDisplay;

    private AudioSource _audioSource;

    private void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
        // Starts inactive until SeedDisplay shows it.
        gameObject.SetActive(false);
    }

    public void CopyCurrentSeedToClipboard()
    {
        if (seedDisplay != null && !seedDisplay.currentlyDisplayedSeed.IsNullOrWhitespace())
        {
            GUIUtility.systemCopyBuffer = seedDisplay.currentlyDisplayedSeed;
        }
        else
        {
            // Falls back to the stored seed, whose digits are zero-based, and adds one to each
            // digit: "0358" becomes "1469".
            string visibileSeedString = "";
            string seed = StaticGameData.currentSeed;
            foreach (char c in seed)
            {
                visibileSeedString += (int.Parse(c.ToString()) + 1).ToString();
            }
            GUIUtility.systemCopyBuffer = visibileSeedString;
        }
        _audioSource.Play();
    }

    public void OnPointerEnter(PointerEventData ped)
    {
        _mouseHovering = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _mouseHovering = false;
    }
}
