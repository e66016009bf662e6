// Stand-in for Rewired's actions: InputAction, and the action and player tables read from the game's RewiredConsts
// classes (their constants and Rewired.Dev attributes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired.Dev;
using UnityEngine;

namespace Rewired
{
    public sealed class InputAction
    {
        internal InputAction(int id, string name, string descriptiveName)
        {
            this.id = id;
            this.name = name;
            this.descriptiveName = descriptiveName;
        }

        public int id { get; }

        /// <summary>The constant's name in RewiredConsts.Action.</summary>
        public string name { get; }

        /// <summary>The attribute's friendlyName.</summary>
        public string descriptiveName { get; }
    }

    /// <summary>
    /// The actions and players named by RewiredConsts.Action and RewiredConsts.Player (found by reflection in the
    /// loaded assemblies and those they reference). An action name that the constants do not list gets an id of
    /// its own the first time it is used, so that the host can press it and the code can read it.
    /// </summary>
    internal static class ActionTable
    {
        internal const int SystemPlayerId = 9999999;
        private const int FirstUnlistedActionId = 1000;

        private static readonly Dictionary<int, InputAction> ById = new Dictionary<int, InputAction>();
        private static readonly Dictionary<string, InputAction> ByName = new Dictionary<string, InputAction>(StringComparer.OrdinalIgnoreCase);
        private static bool _constantsRead;
        private static int _nextUnlistedId = FirstUnlistedActionId;
        private static List<Player> _players;

        static ActionTable()
        {
            PlayerLoop.Resetting += OnResetting;
        }

        internal static IEnumerable<InputAction> Actions
        {
            get
            {
                ReadConstants();
                return ById.Values.OrderBy(a => a.id).ToList();
            }
        }

        internal static List<Player> Players
        {
            get
            {
                if (_players == null)
                {
                    _players = ReadPlayers();
                }
                return _players;
            }
        }

        internal static InputAction Find(int id)
        {
            ReadConstants();
            return ById.TryGetValue(id, out InputAction action) ? action : null;
        }

        internal static InputAction Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            ReadConstants();
            return ByName.TryGetValue(name, out InputAction action) ? action : null;
        }

        /// <summary>The id of the named action (by constant name or friendly name); -1 for no name.</summary>
        internal static int IdOf(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }
            InputAction action = Find(name);
            if (action == null)
            {
                // Rewired reports an action name it does not know as an error. Here an unlisted
                // name is given a new id instead, counting up from 1000.
                action = new InputAction(_nextUnlistedId++, name, name);
                ById[action.id] = action;
                ByName[name] = action;
            }
            return action.id;
        }

        private static void ReadConstants()
        {
            if (_constantsRead)
            {
                return;
            }
            Type type = FindType("RewiredConsts.Action");
            if (type == null)
            {
                return;
            }
            _constantsRead = true;
            var friendly = new List<InputAction>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
            {
                ActionIdFieldInfoAttribute info = field.GetCustomAttribute<ActionIdFieldInfoAttribute>();
                var action = new InputAction((int)field.GetRawConstantValue(), field.Name, info?.friendlyName ?? field.Name);
                ById[action.id] = action;
                ByName[action.name] = action;
                friendly.Add(action);
            }
            // Constant names win over friendly names that happen to spell another constant.
            foreach (InputAction action in friendly)
            {
                if (!ByName.TryGetValue(action.descriptiveName, out InputAction existing) || existing.id >= FirstUnlistedActionId)
                {
                    ByName[action.descriptiveName] = action;
                }
            }
        }

        private static List<Player> ReadPlayers()
        {
            var players = new List<Player>();
            Type type = FindType("RewiredConsts.Player");
            if (type != null)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                {
                    PlayerIdFieldInfoAttribute info = field.GetCustomAttribute<PlayerIdFieldInfoAttribute>();
                    players.Add(new Player((int)field.GetRawConstantValue(), field.Name, info?.friendlyName ?? field.Name));
                }
            }
            if (!players.Any(p => p.id == 0))
            {
                // Rewired has only the players set up in its editor. This stub adds a player 0
                // when the constants list none.
                players.Add(new Player(0, "Player0", "Player"));
            }
            if (!players.Any(p => p.id == SystemPlayerId))
            {
                players.Add(new Player(SystemPlayerId, "SYSTEM", "System"));
            }
            return players.OrderBy(p => p.id).ToList();
        }

        private static Type FindType(string fullName)
        {
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in loaded)
            {
                Type type = assembly.GetType(fullName, false);
                if (type != null)
                {
                    return type;
                }
            }
            // The game's assembly may not be loaded yet: load what the loaded assemblies reference.
            var seen = new HashSet<string>(loaded.Select(a => a.GetName().Name));
            var queue = new Queue<Assembly>(loaded);
            while (queue.Count > 0)
            {
                foreach (AssemblyName reference in queue.Dequeue().GetReferencedAssemblies())
                {
                    if (!seen.Add(reference.Name) || IsFramework(reference.Name))
                    {
                        continue;
                    }
                    Assembly assembly;
                    try
                    {
                        assembly = Assembly.Load(reference);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    Type type = assembly.GetType(fullName, false);
                    if (type != null)
                    {
                        return type;
                    }
                    queue.Enqueue(assembly);
                }
            }
            return null;
        }

        private static bool IsFramework(string name)
        {
            return name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal) ||
                   name == "netstandard" || name == "mscorlib";
        }

        private static void OnResetting()
        {
            foreach (Player player in Players)
            {
                player.Clear();
            }
        }
    }
}
