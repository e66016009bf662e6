// Stand-in for the Dialogue System's conversation runner (PixelCrushers.DialogueSystem: ConversationController and
// the static Sequencer). Each entry reached runs its script and onExecute calls, is shown as a line (the line events
// go to the Dialogue Manager's and the participants' GameObjects, as engine messages), and runs its sequence; when
// the sequence is done the first valid NPC entry linked follows, else the valid player entries are offered as a
// response menu, else the conversation ends. Sequence commands: SendMessage(method, arg, subject, broadcast),
// WaitForMessage(message), Delay(seconds or {{end}}), Continue(), None(); a command may end in @seconds or
// @Message(message) to run later.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PixelCrushers.DialogueSystem
{
    public class ConversationController
    {
        private readonly DialogueSystemController _owner;
        private readonly HashSet<string> _awaitedMessages = new HashSet<string>();
        private readonly List<DeferredCommand> _deferred = new List<DeferredCommand>();
        private Conversation _conversation;
        private DialogueEntry _entry;
        private bool _lineRunning;
        private bool _menuShowing;
        private bool _continued;
        private float _waitUntil;

        private sealed class DeferredCommand
        {
            public float time;
            public string message;
            public string command;
        }

        internal ConversationController(DialogueSystemController owner)
        {
            _owner = owner;
        }

        public bool isActive { get; private set; }

        public ConversationState currentState { get; private set; }

        public Conversation conversation => _conversation;

        public string conversationTitle => _conversation != null ? _conversation.Title : "";

        public Transform actor { get; private set; }

        public Transform conversant { get; private set; }

        private static float now => Time.unscaledTime;

        internal void Begin(Conversation conversation, Transform actorTransform, Transform conversantTransform)
        {
            _conversation = conversation;
            actor = actorTransform;
            conversant = conversantTransform;
            isActive = true;
            if (DialogueDebug.logInfo)
            {
                Debug.Log("Dialogue System: Starting conversation '" + conversation.Title + "'");
            }
            SendToParticipants("OnConversationStart", actor);
            if (isActive)
            {
                GotoEntry(conversation.GetFirstDialogueEntry());
            }
        }

        /// <summary>Follows the chosen response, when the response menu is showing.</summary>
        public void SelectResponse(SelectedResponseEventArgs e)
        {
            if (!isActive || !_menuShowing || e == null || e.response == null || !e.response.enabled)
            {
                return;
            }
            _menuShowing = false;
            if (_owner.dialogueUI != null)
            {
                _owner.dialogueUI.HideResponses();
            }
            GotoEntry(e.response.destinationEntry);
        }

        public void UpdateResponses()
        {
            if (!isActive || currentState == null)
            {
                return;
            }
            FindResponses(_entry, out Response[] npcResponses, out Response[] pcResponses);
            currentState.npcResponses = npcResponses;
            currentState.pcResponses = pcResponses;
            if (_menuShowing)
            {
                _menuShowing = false;
                FollowResponses();
            }
        }

        /// <summary>Stops the conversation: OnConversationCancelled, then the usual end.</summary>
        public void Close()
        {
            if (!isActive)
            {
                return;
            }
            SendToParticipants("OnConversationCancelled", actor);
            End();
        }

        internal void Tick()
        {
            if (!isActive || !_lineRunning)
            {
                return;
            }
            foreach (DeferredCommand due in _deferred.Where(d => d.message == null && d.time <= now).ToArray())
            {
                _deferred.Remove(due);
                RunCommand(due.command);
                if (!isActive || !_lineRunning)
                {
                    return;
                }
            }
            if (_continued || (_awaitedMessages.Count == 0 && _deferred.Count == 0 && now >= _waitUntil))
            {
                FinishLine();
            }
        }

        internal void OnSequencerMessage(string message)
        {
            if (!isActive || !_lineRunning)
            {
                return;
            }
            _awaitedMessages.Remove(message);
            foreach (DeferredCommand due in _deferred.Where(d => d.message == message).ToArray())
            {
                _deferred.Remove(due);
                RunCommand(due.command);
            }
        }

        private void GotoEntry(DialogueEntry entry)
        {
            if (entry == null)
            {
                End();
                return;
            }
            _entry = entry;
            _menuShowing = false;
            Lua.Run(entry.userScript);
            entry.onExecute.Invoke();
            foreach (DialogueEntry.ExecuteCall call in entry.executeCalls)
            {
                Execute(call);
            }
            if (!isActive || _entry != entry)
            {
                return;
            }
            FindResponses(entry, out Response[] npcResponses, out Response[] pcResponses);
            Transform speaker = entry.isPlayer ? actor : conversant;
            Transform listener = entry.isPlayer ? conversant : actor;
            var subtitle = new Subtitle(
                new CharacterInfo(string.IsNullOrEmpty(entry.speaker) ? (entry.isPlayer ? "Player" : speaker.name) : entry.speaker, entry.isPlayer, speaker),
                new CharacterInfo(listener.name, !entry.isPlayer, listener),
                new FormattedText(entry.currentDialogueText), entry.Sequence, entry);
            currentState = new ConversationState(subtitle, npcResponses, pcResponses);

            _awaitedMessages.Clear();
            _deferred.Clear();
            _continued = false;
            // A blank Sequence runs no command here, so with _waitUntil set to now the next Tick
            // finishes the line at once; the real Dialogue System instead plays its Default
            // Sequence for a blank entry, which is Delay({{end}}) unless changed.
            _waitUntil = now;
            _lineRunning = true;
            if (subtitle.formattedText.text.Length > 0)
            {
                if (DialogueDebug.logInfo)
                {
                    Debug.Log("Dialogue System: " + subtitle.speakerInfo.Name + " says '" + subtitle.formattedText.text + "'");
                }
                if (_owner.dialogueUI != null)
                {
                    _owner.dialogueUI.ShowSubtitle(subtitle);
                }
                SendToParticipants("OnConversationLine", subtitle);
            }
            foreach (string command in SplitCommands(entry.Sequence))
            {
                if (!isActive || _entry != entry)
                {
                    return;
                }
                RunCommand(command);
            }
        }

        private void FinishLine()
        {
            _lineRunning = false;
            if (currentState.subtitle.formattedText.text.Length > 0)
            {
                SendToParticipants("OnConversationLineEnd", currentState.subtitle);
            }
            if (isActive && !_lineRunning)
            {
                FollowResponses();
            }
        }

        private void FollowResponses()
        {
            if (currentState.hasNPCResponse)
            {
                GotoEntry(currentState.firstNPCResponse.destinationEntry);
            }
            else if (currentState.hasPCResponses)
            {
                _menuShowing = true;
                if (DialogueDebug.logInfo)
                {
                    Debug.Log("Dialogue System: Response menu: " + string.Join(" | ", currentState.pcResponses.Select((r, i) => (i + 1) + ". " + r.formattedText.text)));
                }
                if (_owner.dialogueUI != null)
                {
                    _owner.dialogueUI.ShowResponses(currentState.subtitle, currentState.pcResponses, 0f);
                }
                SendToParticipants("OnConversationResponseMenu", currentState.pcResponses);
            }
            else
            {
                End();
            }
        }

        private void End()
        {
            isActive = false;
            _lineRunning = false;
            _menuShowing = false;
            _awaitedMessages.Clear();
            _deferred.Clear();
            if (DialogueDebug.logInfo)
            {
                Debug.Log("Dialogue System: Ending conversation '" + conversationTitle + "'");
            }
            if (_owner != null && _owner.dialogueUI != null)
            {
                _owner.dialogueUI.Close();
            }
            SendToParticipants("OnConversationEnd", actor);
            currentState = null;
        }

        /// <summary>The linked entries whose conditions hold, split into the NPC's and the player's.</summary>
        private void FindResponses(DialogueEntry entry, out Response[] npcResponses, out Response[] pcResponses)
        {
            var npc = new List<Response>();
            var pc = new List<Response>();
            // Every outgoing link whose destination exists and whose Conditions pass is kept, in
            // link order; this stub ignores link priorities, while the real Dialogue System keeps
            // only the links of the highest priority that has a valid entry.
            foreach (Link link in entry.outgoingLinks)
            {
                Conversation target = link.destinationConversationID == _conversation.id
                    ? _conversation
                    : DialogueManager.masterDatabase.GetConversation(link.destinationConversationID);
                DialogueEntry destination = target?.GetDialogueEntry(link.destinationDialogueID);
                if (destination == null || !Lua.IsTrue(destination.conditionsString))
                {
                    continue;
                }
                (destination.isPlayer ? pc : npc).Add(new Response(new FormattedText(destination.currentMenuText), destination));
            }
            npcResponses = npc.ToArray();
            pcResponses = pc.ToArray();
        }

        /// <summary>Sends the engine message to every behaviour of the Dialogue Manager's and the participants' GameObjects.</summary>
        private void SendToParticipants(string message, object argument)
        {
            var targets = new List<GameObject>();
            foreach (Component c in new Component[] { _owner, actor, conversant })
            {
                if (c != null && !targets.Contains(c.gameObject))
                {
                    targets.Add(c.gameObject);
                }
            }
            foreach (GameObject go in targets)
            {
                foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
                {
                    if (behaviour != null)
                    {
                        Messages.Send(behaviour, message, argument);
                    }
                }
            }
        }

        private static List<string> SplitCommands(string sequence)
        {
            var commands = new List<string>();
            if (string.IsNullOrWhiteSpace(sequence))
            {
                return commands;
            }
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in sequence)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '(')
                {
                    depth++;
                }
                else if (!quoted && c == ')')
                {
                    depth--;
                }
                if ((c == ';' || c == '\n') && depth <= 0 && !quoted)
                {
                    commands.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            commands.Add(current.ToString());
            return commands.Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        private void RunCommand(string command)
        {
            // The required keyword is only stripped here, and the command runs like any other; in
            // the real sequencer it makes a command run even when the line is skipped, and nothing
            // skips a line in this stub.
            if (command.StartsWith("required ", StringComparison.Ordinal))
            {
                command = command.Substring("required ".Length).Trim();
            }
            int open = command.IndexOf('(');
            int close = command.LastIndexOf(')');
            int at = command.IndexOf('@', close < 0 ? 0 : close);
            if (at >= 0)
            {
                string timing = command.Substring(at + 1).Trim();
                string body = command.Substring(0, at).Trim();
                if (timing.StartsWith("Message(", StringComparison.Ordinal) && timing.EndsWith(")", StringComparison.Ordinal))
                {
                    _deferred.Add(new DeferredCommand { message = timing.Substring(8, timing.Length - 9).Trim(), command = body });
                    return;
                }
                if (float.TryParse(timing, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                {
                    if (seconds > 0f)
                    {
                        _deferred.Add(new DeferredCommand { time = now + seconds, command = body });
                        return;
                    }
                    command = body;
                    close = command.LastIndexOf(')');
                }
            }
            string name = (open >= 0 ? command.Substring(0, open) : command).Trim();
            string[] args = open >= 0 && close > open ? SplitArguments(command.Substring(open + 1, close - open - 1)) : new string[0];
            string Arg(int i) => i < args.Length ? args[i] : "";
            switch (name)
            {
                case "None":
                    break;
                case "Continue":
                    _continued = true;
                    break;
                case "Delay":
                    _waitUntil = Mathf.Max(_waitUntil, now + ParseSeconds(Arg(0)));
                    break;
                case "WaitForMessage":
                    _awaitedMessages.Add(Arg(0));
                    break;
                case "SendMessage":
                    SendMessage(Arg(0), Arg(1), Arg(2), string.Equals(Arg(3), "broadcast", StringComparison.OrdinalIgnoreCase));
                    break;
                // Only None, Continue, Delay, WaitForMessage and SendMessage exist in this stub.
                // Any other name is logged and does nothing, and it does not hold the line open.
                // That includes a custom command, which the real sequencer would find as a
                // SequencerCommand<Name> component.
                default:
                    if (DialogueDebug.logWarnings)
                    {
                        Debug.LogWarning("Dialogue System: Sequencer: Can't find any built-in sequencer command named " + name + "()");
                    }
                    break;
            }
        }

        private float ParseSeconds(string value)
        {
            if (value == "{{end}}")
            {
                int length = currentState != null ? currentState.subtitle.formattedText.text.Length : 0;
                return Mathf.Max(_owner.minSubtitleSeconds, length / Mathf.Max(1f, _owner.subtitleCharsPerSecond));
            }
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) ? seconds : 0f;
        }

        private static string[] SplitArguments(string text)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ',' && !quoted)
                {
                    args.Add(current.ToString().Trim());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            args.Add(current.ToString().Trim());
            return args.ToArray();
        }

        /// <summary>Unity's SendMessage (or BroadcastMessage) with a string argument, to the subject: a GameObject's name, speaker or listener (the default).</summary>
        private void SendMessage(string method, string argument, string subject, bool broadcast)
        {
            GameObject target;
            if (string.IsNullOrEmpty(subject) || subject == "speaker")
            {
                target = (currentState != null ? currentState.subtitle.speakerInfo.transform : conversant)?.gameObject;
            }
            else if (subject == "listener")
            {
                target = (currentState != null ? currentState.subtitle.listenerInfo.transform : actor)?.gameObject;
            }
            else
            {
                target = GameObject.Find(subject);
            }
            if (target == null)
            {
                if (DialogueDebug.logWarnings)
                {
                    Debug.LogWarning("Dialogue System: Sequencer: SendMessage(" + method + "): subject '" + subject + "' not found");
                }
                return;
            }
            MonoBehaviour[] behaviours = broadcast ? target.GetComponentsInChildren<MonoBehaviour>(true) : target.GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour != null)
                {
                    Messages.Send(behaviour, method, string.IsNullOrEmpty(argument) ? null : argument);
                }
            }
        }

        /// <summary>An entry's onExecute call, as a UnityEvent's persistent call: the method on the named target, with its argument converted.</summary>
        private void Execute(DialogueEntry.ExecuteCall call)
        {
            var receivers = new List<object>();
            foreach (Object target in _owner.eventTargets)
            {
                if (target != null && target.name == call.target)
                {
                    if (target is GameObject go)
                    {
                        receivers.AddRange(go.GetComponents<MonoBehaviour>());
                    }
                    else
                    {
                        receivers.Add(target);
                    }
                }
            }
            if (receivers.Count == 0)
            {
                GameObject found = string.IsNullOrEmpty(call.target) ? _owner.gameObject : GameObject.Find(call.target);
                if (found != null)
                {
                    receivers.AddRange(found.GetComponents<MonoBehaviour>());
                }
            }
            bool called = false;
            foreach (object receiver in receivers)
            {
                MethodInfo method = receiver.GetType()
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == call.method && m.GetParameters().Length <= 1);
                if (method == null)
                {
                    continue;
                }
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = parameters.Length == 0 ? null : new[] { ConvertArgument(call.argument, parameters[0].ParameterType) };
                method.Invoke(receiver, values);
                called = true;
            }
            if (!called && DialogueDebug.logWarnings)
            {
                Debug.LogWarning("Dialogue System: onExecute: no method " + call.method + " on '" + call.target + "'");
            }
        }

        private object ConvertArgument(string argument, Type type)
        {
            if (type == typeof(string))
            {
                return argument;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return _owner.eventTargets.FirstOrDefault(o => o != null && o.name == argument && type.IsInstanceOfType(o));
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, argument, true);
            }
            if (string.IsNullOrEmpty(argument))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Sequencer.Message wakes the active conversation's WaitForMessage and @Message commands.</summary>
    public static class Sequencer
    {
        public static void Message(string message)
        {
            if (DialogueManager.hasInstance)
            {
                DialogueManager.instance.conversationController.OnSequencerMessage(message);
            }
        }
    }
}
