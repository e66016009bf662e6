// Stand-in for the Dialogue System's DialogueLua (PixelCrushers.DialogueSystem): reads and writes the Lua
// Variable[] table that conversations' conditions and scripts use. A variable never set reads as nil.
namespace PixelCrushers.DialogueSystem
{
    public static class DialogueLua
    {
        /// <summary>Sets Variable[name]: a bool, a string, any number (kept as a Lua number), or null for nil.</summary>
        public static void SetVariable(string variable, object value)
        {
            object luaValue = Lua.ToLuaValue(value);
            if (luaValue == null)
            {
                Lua.Variables.Remove(variable);
            }
            else
            {
                Lua.Variables[variable] = luaValue;
            }
        }

        public static Lua.Result GetVariable(string variable)
        {
            return new Lua.Result(Lua.Variables.TryGetValue(variable, out object value) ? value : null);
        }
    }
}
