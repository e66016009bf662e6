// Stand-in for the Dialogue System's database (PixelCrushers.DialogueSystem: DialogueDatabase, Conversation,
// DialogueEntry, Link, Variable), read from a plain JSON file instead of the editor's asset. The format:
//   { "variables": { "upgradeCost": 20, "met": false, "name": "text" },
//     "conversations": [ { "title": "Scenario/Name", "entries": [
//       { "id": 0, "links": [1] },                                  <- the START entry (the first, or id 0)
//       { "id": 1, "speaker": "Hero", "text": "A line.", "sequence": "SendMessage(Method,arg,ObjectName); WaitForMessage(Done)",
//         "script": "Variable[\"x\"] = 1", "condition": "Variable[\"x\"] == 1",
//         "onExecute": [ { "target": "NameOfAssetOrGameObject", "method": "HealPlayer", "arg": "5" } ], "links": [2, 3] },
//       { "id": 2, "player": true, "text": "A response", "menuText": "Button text (defaults to text)", "links": [] } ] } ] }
// An entry with "player": true is the player's: linked from a line, it is offered as a response.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Only variables and conversations are held here, while the Dialogue System's database also
    /// lists actors, items and locations.
    /// </summary>
    public class DialogueDatabase : ScriptableObject
    {
        public List<Variable> variables = new List<Variable>();
        public List<Conversation> conversations = new List<Conversation>();

        public Conversation GetConversation(string conversationTitle)
        {
            return conversations.Find(c => string.Equals(c.Title, conversationTitle, StringComparison.Ordinal));
        }

        public Conversation GetConversation(int conversationID)
        {
            return conversations.Find(c => c.id == conversationID);
        }

        public static DialogueDatabase FromFile(string path)
        {
            DialogueDatabase database = FromJson(File.ReadAllText(path));
            database.name = Path.GetFileNameWithoutExtension(path);
            return database;
        }

        public static DialogueDatabase FromJson(string json)
        {
            var database = CreateInstance<DialogueDatabase>();
            using (JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                JsonElement root = document.RootElement;
                if (root.TryGetProperty("variables", out JsonElement variables))
                {
                    foreach (JsonProperty variable in variables.EnumerateObject())
                    {
                        database.variables.Add(new Variable { Name = variable.Name, InitialValue = ReadValue(variable.Value) });
                    }
                }
                if (root.TryGetProperty("conversations", out JsonElement conversations))
                {
                    foreach (JsonElement element in conversations.EnumerateArray())
                    {
                        // Conversations are numbered by their place in the file, counting from 1,
                        // so the third one gets id 3. The Dialogue System instead keeps each
                        // conversation's ID in the database itself.
                        database.conversations.Add(ReadConversation(element, database.conversations.Count + 1));
                    }
                }
            }
            return database;
        }

        private static Conversation ReadConversation(JsonElement element, int id)
        {
            var conversation = new Conversation { id = id, Title = ReadString(element, "title") };
            if (element.TryGetProperty("entries", out JsonElement entries))
            {
                foreach (JsonElement e in entries.EnumerateArray())
                {
                    var entry = new DialogueEntry
                    {
                        id = e.TryGetProperty("id", out JsonElement entryId) ? entryId.GetInt32() : conversation.dialogueEntries.Count,
                        conversationID = id,
                        speaker = ReadString(e, "speaker"),
                        isPlayer = e.TryGetProperty("player", out JsonElement player) && player.ValueKind == JsonValueKind.True,
                        DialogueText = ReadString(e, "text"),
                        MenuText = ReadString(e, "menuText"),
                        Sequence = ReadString(e, "sequence"),
                        conditionsString = ReadString(e, "condition"),
                        userScript = ReadString(e, "script")
                    };
                    if (e.TryGetProperty("links", out JsonElement links))
                    {
                        foreach (JsonElement link in links.EnumerateArray())
                        {
                            // Every link read from the file points into its own conversation. The
                            // Dialogue System's links can also lead into another conversation.
                            entry.outgoingLinks.Add(new Link(id, entry.id, id, link.GetInt32()));
                        }
                    }
                    if (e.TryGetProperty("onExecute", out JsonElement calls))
                    {
                        foreach (JsonElement call in calls.EnumerateArray())
                        {
                            entry.executeCalls.Add(new DialogueEntry.ExecuteCall(ReadString(call, "target"), ReadString(call, "method"), ReadString(call, "arg")));
                        }
                    }
                    conversation.dialogueEntries.Add(entry);
                }
            }
            return conversation;
        }

        private static string ReadString(JsonElement element, string property)
        {
            if (!element.TryGetProperty(property, out JsonElement value) || value.ValueKind == JsonValueKind.Null)
            {
                return "";
            }
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        private static object ReadValue(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Number:
                    return value.GetDouble();
                case JsonValueKind.String:
                    return value.GetString();
                default:
                    return null;
            }
        }
    }

    [Serializable]
    public class Variable
    {
        public string Name;
        /// <summary>A bool, a number (double) or a string.</summary>
        public object InitialValue;
    }

    [Serializable]
    public class Conversation
    {
        public int id;
        public string Title;
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();

        public DialogueEntry GetDialogueEntry(int dialogueEntryID)
        {
            return dialogueEntries.Find(e => e.id == dialogueEntryID);
        }

        /// <summary>The START entry: id 0 if there is one, else the first.</summary>
        public DialogueEntry GetFirstDialogueEntry()
        {
            return GetDialogueEntry(0) ?? (dialogueEntries.Count > 0 ? dialogueEntries[0] : null);
        }
    }

    [Serializable]
    public class DialogueEntry
    {
        /// <summary>A call that the entry makes when it is reached: the named method of the named asset or object, with one argument.</summary>
        public class ExecuteCall
        {
            public ExecuteCall(string target, string method, string argument)
            {
                this.target = target;
                this.method = method;
                this.argument = argument;
            }

            public string target { get; private set; }

            public string method { get; private set; }

            public string argument { get; private set; }
        }

        public int id;
        public int conversationID;
        /// <summary>The speaking actor's name.</summary>
        public string speaker = "";
        /// <summary>
        /// This player flag and the speaker name take the place of the actor and conversant IDs
        /// that the Dialogue System's entries hold.
        /// </summary>
        public bool isPlayer;
        public string DialogueText = "";
        public string MenuText = "";
        public string Sequence = "";
        public string conditionsString = "";
        public string userScript = "";
        public List<Link> outgoingLinks = new List<Link>();
        public UnityEvent onExecute = new UnityEvent();
        public List<ExecuteCall> executeCalls = new List<ExecuteCall>();

        /// <summary>
        /// This gives DialogueText as it stands, whatever the current language. The Dialogue
        /// System's entries give the localized text here when there is one.
        /// </summary>
        public string currentDialogueText => DialogueText;

        public string currentMenuText => string.IsNullOrEmpty(MenuText) ? DialogueText : MenuText;
    }

    [Serializable]
    public class Link
    {
        public int originConversationID;
        public int originDialogueID;
        public int destinationConversationID;
        public int destinationDialogueID;

        public Link(int originConversationID, int originDialogueID, int destinationConversationID, int destinationDialogueID)
        {
            this.originConversationID = originConversationID;
            this.originDialogueID = originDialogueID;
            this.destinationConversationID = destinationConversationID;
            this.destinationDialogueID = destinationDialogueID;
        }
    }
}
