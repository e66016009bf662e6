/*
 * Shows dialogue as plain text when the current localization language code is "ja". It turns off
 * the text animator and its player, switches the TextMeshPro field back to normal rendering, and
 * strips every angle-bracket tag from the text. Start strips the initial text. After that, each
 * conversation line reported by the dialogue events replaces the field's text with a tag-free
 * copy.
 */
using System;
using System.Text.RegularExpressions;
using Febucci.UI;
using I2.Loc;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;

public class JapaneseTextAnimatorFix : MonoBehaviour
{
    /// <summary>
    /// The match is lazy, so "&lt;b&gt;hi&lt;/b&gt;" yields "hi" rather than one match swallowing
    /// the whole string, and (.|\n) lets a tag span a line break.
    /// </summary>
    const string tagPattern = @"<(.|\n)*?>";

    public DialogueSystemEvents dialogueSystemEvents;

    private TextAnimator _textAnimator;
    private TMP_Text _textField;

    // Start is called before the first frame update
    private void Start()
    {
        if (LocalizationManager.CurrentLanguageCode != "ja")
        {
            // OnEnable has already run by this point, so disabling here triggers OnDisable and
            // removes the line listener again for other languages.
            enabled = false;
            return;
        }

        _textAnimator = GetComponent<TextAnimator>();
        _textField = GetComponent<TMP_Text>();

        GetComponent<TextAnimatorPlayer>().enabled = false;
        _textAnimator.enabled = false;
        _textField.renderMode = TextRenderFlags.Render;

        RemoveTags(_textField.text);
    }

    private void OnEnable()
    {
        dialogueSystemEvents.conversationEvents.onConversationLine.AddListener(CheckTagRemoval);
    }

    private void OnDisable()
    {
        dialogueSystemEvents.conversationEvents.onConversationLine.RemoveListener(CheckTagRemoval);
    }

    private void CheckTagRemoval(Subtitle arg0)
    {
        RemoveTags(arg0.formattedText.text);
    }

    private void RemoveTags(string newString)
    {
        _textField.text = Regex.Replace(newString, tagPattern, string.Empty);
    }
}
