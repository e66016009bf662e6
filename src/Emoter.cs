using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Emoter : MonoBehaviour
{
    public enum Emote
    {
        NONE,
        QUESTION,
        EXCLAMATION,
    }

    public TMP_Text _emoteText;      // Gameobject that will be move to emote
    public float _exclaimHeight = 0.2f;

    private float _emoteStartHeight;

    private void Awake()
    {
        // Only the starting y is stored. Update then sets y around this height, while x and z
        // follow the object.
        _emoteStartHeight = _emoteText.transform.position.y;
    }

    /// <summary>
    /// Shows a bobbing question mark or exclamation mark on the text object, and can hide it after
    /// a set time.
    /// </summary>
    public void ShowEmote(Emote emoteType, float duration = -1)
    {
        // The default of -1, or any value of zero or less, leaves the emote visible until
        // HideEmote is called.
        if (duration > 0)
        {
            // The timer is started before the switch, so a NONE request with a positive duration
            // still schedules a hide.
            StartCoroutine(HideEmoteAfterTime(duration));
        }
        switch (emoteType)
        {
            case Emote.QUESTION:
                _emoteText.gameObject.SetActive(true);
                _emoteText.text = "?";
                break;
            case Emote.EXCLAMATION:
                _emoteText.gameObject.SetActive(true);
                _emoteText.text = "!";
                break;
            default:
                Debug.LogWarning("Unsupported Emote requested: " + emoteType.ToString());
                break;
        }
    }

    System.Collections.IEnumerator HideEmoteAfterTime(float duration)
    {
        yield return new WaitForSeconds(duration);
        HideEmote();
    }

    public void HideEmote()
    {
        _emoteText.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (_emoteText.isActiveAndEnabled)
        {
            Vector3 newPosition = _emoteText.transform.position;
            // Sine of twice the time moves y up to _exclaimHeight above and below the start
            // height, completing a full cycle about every 3.14 seconds.
            newPosition.y = _emoteStartHeight + _exclaimHeight * Mathf.Sin(Time.time * 2f);
            _emoteText.transform.position = newPosition;
        }
    }
}
