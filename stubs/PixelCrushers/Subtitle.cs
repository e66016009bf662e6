// Stand-in for the Dialogue System's line and response records (PixelCrushers.DialogueSystem: Subtitle,
// Response, FormattedText, CharacterInfo, ConversationState, SelectedResponseEventArgs).
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class FormattedText
    {
        public FormattedText(string text)
        {
            this.text = text ?? "";
        }

        public string text { get; set; }
    }

    /// <summary>A participant of a line: the actor's name, whether it is the player, and its transform.</summary>
    public class CharacterInfo
    {
        public CharacterInfo(string name, bool isPlayer, Transform transform)
        {
            Name = name ?? "";
            this.isPlayer = isPlayer;
            this.transform = transform;
        }

        public string Name { get; private set; }

        public bool isPlayer { get; private set; }

        public Transform transform { get; set; }
    }

    public class Subtitle
    {
        public Subtitle(CharacterInfo speakerInfo, CharacterInfo listenerInfo, FormattedText formattedText, string sequence, DialogueEntry dialogueEntry)
        {
            this.speakerInfo = speakerInfo;
            this.listenerInfo = listenerInfo;
            this.formattedText = formattedText;
            this.sequence = sequence ?? "";
            this.dialogueEntry = dialogueEntry;
        }

        public CharacterInfo speakerInfo { get; private set; }

        public CharacterInfo listenerInfo { get; private set; }

        public FormattedText formattedText { get; private set; }

        public string sequence { get; private set; }

        public DialogueEntry dialogueEntry { get; private set; }
    }

    public class Response
    {
        public Response(FormattedText formattedText, DialogueEntry destinationEntry, bool enabled = true)
        {
            this.formattedText = formattedText;
            this.destinationEntry = destinationEntry;
            this.enabled = enabled;
        }

        public FormattedText formattedText;
        public DialogueEntry destinationEntry;
        public bool enabled;
    }

    /// <summary>The line being shown and the entries that may follow it, those whose conditions hold.</summary>
    public class ConversationState
    {
        public ConversationState(Subtitle subtitle, Response[] npcResponses, Response[] pcResponses)
        {
            this.subtitle = subtitle;
            this.npcResponses = npcResponses;
            this.pcResponses = pcResponses;
        }

        public Subtitle subtitle { get; private set; }

        public Response[] npcResponses { get; internal set; }

        public Response[] pcResponses { get; internal set; }

        public bool hasNPCResponse => npcResponses.Length > 0;

        public bool hasPCResponses => pcResponses.Length > 0;

        public Response firstNPCResponse => hasNPCResponse ? npcResponses[0] : null;
    }

    public class SelectedResponseEventArgs : System.EventArgs
    {
        public SelectedResponseEventArgs(Response response)
        {
            this.response = response;
        }

        public Response response { get; private set; }
    }
}
