// Stand-in for the Dialogue System's manager (PixelCrushers.DialogueSystem: DialogueManager, the
// DialogueSystemController component it fronts, DialogueDebug): starts and stops conversations from the loaded
// databases, and holds the master database that the databases given to it (initialDatabase, AddDatabase) fill.
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class DialogueDebug
    {
        public enum DebugLevel
        {
            None,
            Error,
            Warning,
            Info
        }

        static DialogueDebug()
        {
            PlayerLoop.Resetting += () => level = DebugLevel.Warning;
        }

        /// <summary>At Info, conversations, lines and response menus are logged.</summary>
        public static DebugLevel level { get; set; } = DebugLevel.Warning;

        internal static bool logInfo => level >= DebugLevel.Info;

        internal static bool logWarnings => level >= DebugLevel.Warning;

        internal static bool logErrors => level >= DebugLevel.Error;
    }

    public static class DialogueManager
    {
        private static DialogueSystemController _instance;
        private static DialogueDatabase _masterDatabase;

        static DialogueManager()
        {
            PlayerLoop.Resetting += () =>
            {
                _instance = null;
                _masterDatabase = null;
            };
        }

        /// <summary>The live Dialogue System Controller of the scene, or null when there is none.</summary>
        public static DialogueSystemController instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Object.FindObjectOfType<DialogueSystemController>();
                }
                return _instance;
            }
        }

        public static bool hasInstance => instance != null;

        /// <summary>Every conversation and variable of the databases added so far.</summary>
        public static DialogueDatabase masterDatabase
        {
            get
            {
                if (_masterDatabase == null)
                {
                    _masterDatabase = ScriptableObject.CreateInstance<DialogueDatabase>();
                    _masterDatabase.name = "Master Database";
                }
                return _masterDatabase;
            }
        }

        public static string lastConversationStarted { get; internal set; } = "";

        internal static void Register(DialogueSystemController controller)
        {
            if (_instance == null)
            {
                _instance = controller;
            }
        }

        /// <summary>Adds the database's conversations (a title already loaded is kept) and the initial values of its variables not yet set.</summary>
        public static void AddDatabase(DialogueDatabase database)
        {
            if (database == null)
            {
                return;
            }
            DialogueDatabase master = masterDatabase;
            foreach (Conversation conversation in database.conversations)
            {
                if (master.GetConversation(conversation.Title) == null)
                {
                    master.conversations.Add(conversation);
                }
            }
            foreach (Variable variable in database.variables)
            {
                master.variables.Add(variable);
                if (DialogueLua.GetVariable(variable.Name).isNil)
                {
                    DialogueLua.SetVariable(variable.Name, variable.InitialValue);
                }
            }
        }

        public static void StartConversation(string title)
        {
            StartConversation(title, null, null);
        }

        public static void StartConversation(string title, Transform actor)
        {
            StartConversation(title, actor, null);
        }

        public static void StartConversation(string title, Transform actor, Transform conversant)
        {
            if (!hasInstance)
            {
                if (DialogueDebug.logErrors)
                {
                    Debug.LogError("Dialogue System: No Dialogue Manager in the scene to start conversation '" + title + "'");
                }
                return;
            }
            instance.StartConversation(title, actor, conversant);
        }

        /// <summary>Checks the current line's links again (their conditions may read changed variables) and refreshes the response menu.</summary>
        public static void UpdateResponses()
        {
            if (hasInstance)
            {
                instance.conversationController.UpdateResponses();
            }
        }
    }

    /// <summary>The Dialogue Manager component: runs the active conversation with the player loop and shows it on its dialogue UI.</summary>
    public class DialogueSystemController : MonoBehaviour
    {
        /// <summary>The database added when the component starts (or first starts a conversation).</summary>
        public DialogueDatabase initialDatabase;

        /// <summary>Where lines and response buttons are shown; optional.</summary>
        public StandardDialogueUI dialogueUI;

        /// <summary>Assets and objects that entries' onExecute calls may name (by their name), besides the scene's GameObjects.</summary>
        public List<Object> eventTargets = new List<Object>();

        /// <summary>Characters a second for a {{end}} in a sequence, and its least duration.</summary>
        public float subtitleCharsPerSecond = 30f;
        public float minSubtitleSeconds = 2f;

        private ConversationController _conversationController;
        private bool _databaseAdded;

        public ConversationController conversationController => _conversationController ?? (_conversationController = new ConversationController(this));

        public DialogueDatabase masterDatabase => DialogueManager.masterDatabase;

        private void Awake()
        {
            DialogueManager.Register(this);
        }

        private void Start()
        {
            AddInitialDatabase();
        }

        private void Update()
        {
            conversationController.Tick();
        }

        private void OnDestroy()
        {
            if (conversationController.isActive)
            {
                conversationController.Close();
            }
        }

        private void AddInitialDatabase()
        {
            if (!_databaseAdded && initialDatabase != null)
            {
                _databaseAdded = true;
                DialogueManager.AddDatabase(initialDatabase);
            }
        }

        public void StartConversation(string title, Transform actor = null, Transform conversant = null)
        {
            AddInitialDatabase();
            if (conversationController.isActive)
            {
                if (DialogueDebug.logWarnings)
                {
                    Debug.LogWarning("Dialogue System: Another conversation is already active. Not starting '" + title + "'.");
                }
                return;
            }
            Conversation conversation = masterDatabase.GetConversation(title);
            if (conversation == null || conversation.GetFirstDialogueEntry() == null)
            {
                if (DialogueDebug.logWarnings)
                {
                    Debug.LogWarning("Dialogue System: Conversation '" + title + "' not found in database.");
                }
                return;
            }
            DialogueManager.lastConversationStarted = title;
            conversationController.Begin(conversation, actor != null ? actor : transform, conversant != null ? conversant : transform);
        }
    }
}
