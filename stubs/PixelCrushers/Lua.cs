// Stand-in for the Dialogue System's Lua environment (PixelCrushers.DialogueSystem.Lua): a small interpreter for
// the Lua that dialogue data holds: statements `Variable["x"] = expr` (also Variable.x and plain globals) and
// `return expr`; expressions with and/or/not, == ~= < <= > >=, + - * / % .., numbers, strings, true/false/nil.
// Variables live here, kept until the player loop is reset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        /// <summary>A Lua value: nil (null), a bool, a number (double) or a string.</summary>
        public struct Result
        {
            private readonly object _value;

            public Result(object value)
            {
                _value = ToLuaValue(value);
            }

            public object luaValue => _value;

            public bool isNil => _value == null;

            /// <summary>The value as text; nil reads as "nil".</summary>
            public string asString => FormatValue(_value);

            /// <summary>A number truncated, or a string that holds a number; anything else is 0.</summary>
            public int asInt => (int)asDouble;

            public float asFloat => (float)asDouble;

            private double asDouble
            {
                get
                {
                    if (_value is double d)
                    {
                        return d;
                    }
                    return _value is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed) ? parsed : 0;
                }
            }

            public override string ToString()
            {
                return asString;
            }
        }

        public static readonly Result noResult = new Result(null);

        internal static readonly Dictionary<string, object> Variables = new Dictionary<string, object>();
        private static readonly Dictionary<string, object> Globals = new Dictionary<string, object>();

        static Lua()
        {
            PlayerLoop.Resetting += () =>
            {
                Variables.Clear();
                Globals.Clear();
            };
        }

        /// <summary>Runs the code; the value of its `return`, if any, is the result. An error is logged and gives nil.</summary>
        public static Result Run(string luaCode, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrWhiteSpace(luaCode))
            {
                return noResult;
            }
            try
            {
                object value = new Interpreter(luaCode).RunChunk();
                if (debug)
                {
                    Debug.Log("Dialogue System: Lua(" + luaCode + ") = " + FormatValue(value));
                }
                return new Result(value);
            }
            catch (Exception e) when (!allowExceptions)
            {
                Debug.LogError("Dialogue System: Lua code '" + luaCode + "' threw exception '" + e.Message + "'");
                return noResult;
            }
        }

        /// <summary>Whether the condition holds; an empty condition holds.</summary>
        public static bool IsTrue(string luaCondition, bool debug = false, bool allowExceptions = false)
        {
            if (string.IsNullOrWhiteSpace(luaCondition))
            {
                return true;
            }
            Result result = Run("return " + luaCondition, debug, allowExceptions);
            return IsTruthy(result.luaValue);
        }

        internal static object ToLuaValue(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case bool b:
                    return b;
                case string s:
                    return s;
                case double d:
                    return d;
                case Result r:
                    return r.luaValue;
                case Enum e:
                    return e.ToString();
                case IConvertible c when value is sbyte || value is byte || value is short || value is ushort || value is int
                    || value is uint || value is long || value is ulong || value is float || value is decimal:
                    return c.ToDouble(CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static string FormatValue(object value)
        {
            switch (value)
            {
                case null:
                    return "nil";
                case bool b:
                    return b ? "true" : "false";
                case double d:
                    return d == Math.Floor(d) && Math.Abs(d) < 1e15 ? ((long)d).ToString(CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static bool IsTruthy(object value)
        {
            return value != null && !(value is bool b && !b);
        }

        /// <summary>A recursive-descent reader of the chunk that evaluates as it reads.</summary>
        private sealed class Interpreter
        {
            private readonly List<string> _tokens = new List<string>();
            private int _pos;

            public Interpreter(string code)
            {
                Tokenize(code);
            }

            public object RunChunk()
            {
                while (_pos < _tokens.Count)
                {
                    if (Accept(";"))
                    {
                        continue;
                    }
                    if (Accept("return"))
                    {
                        // Whatever follows the returned expression is never read, so `return 1 x =
                        // 2` gives 1 here, while Lua rejects code after a return as a syntax
                        // error.
                        return _pos < _tokens.Count && Peek() != ";" ? Expression() : null;
                    }
                    Statement();
                }
                return null;
            }

            private void Statement()
            {
                int start = _pos;
                string name = Next();
                if (name == "Variable" && (Peek() == "[" || Peek() == "."))
                {
                    string key = VariableKey();
                    Expect("=");
                    Variables[key] = Expression();
                    return;
                }
                if (IsName(name) && Peek() == "=")
                {
                    Next();
                    Globals[name] = Expression();
                    return;
                }
                // Function calls such as f(x), local declarations, and if or for blocks all reach
                // this throw, so Run logs them and gives nil. The Dialogue System's Lua runs all
                // of these.
                throw new FormatException("unexpected '" + _tokens[start] + "'");
            }

            private string VariableKey()
            {
                if (Accept("."))
                {
                    return Next();
                }
                Expect("[");
                object key = Expression();
                Expect("]");
                // The key is the index written out as text, so Variable[1] and Variable["1"] name
                // one entry, and Variable[nil] names "nil". In a Lua table the number and the
                // string are different keys, and assigning to a nil index is an error.
                return FormatValue(key);
            }

            private object Expression()
            {
                object left = And();
                while (Accept("or"))
                {
                    object right = And();
                    left = IsTruthy(left) ? left : right;
                }
                return left;
            }

            private object And()
            {
                object left = Comparison();
                while (Accept("and"))
                {
                    object right = Comparison();
                    left = IsTruthy(left) ? right : left;
                }
                return left;
            }

            private object Comparison()
            {
                object left = Concat();
                while (true)
                {
                    string op = Peek();
                    if (op != "==" && op != "~=" && op != "<" && op != "<=" && op != ">" && op != ">=")
                    {
                        return left;
                    }
                    Next();
                    object right = Concat();
                    left = Compare(op, left, right);
                }
            }

            private static bool Compare(string op, object left, object right)
            {
                if (op == "==" || op == "~=")
                {
                    // Boxed doubles count as equal when both are NaN, so 0/0 == 0/0 is true here,
                    // while in Lua NaN never equals itself.
                    bool equal = Equals(left, right);
                    return op == "==" ? equal : !equal;
                }
                int order;
                if (left is double a && right is double b)
                {
                    order = a.CompareTo(b);
                }
                else if (left is string s && right is string t)
                {
                    order = string.CompareOrdinal(s, t);
                }
                else
                {
                    throw new InvalidOperationException("attempt to compare " + TypeName(left) + " with " + TypeName(right));
                }
                switch (op)
                {
                    case "<":
                        return order < 0;
                    case "<=":
                        return order <= 0;
                    case ">":
                        return order > 0;
                    default:
                        return order >= 0;
                }
            }

            private object Concat()
            {
                object left = Additive();
                if (Accept(".."))
                {
                    object right = Concat();
                    if (!(left is string || left is double) || !(right is string || right is double))
                    {
                        throw new InvalidOperationException("attempt to concatenate a " + TypeName(left is string || left is double ? right : left) + " value");
                    }
                    return FormatValue(left) + FormatValue(right);
                }
                return left;
            }

            private object Additive()
            {
                object left = Multiplicative();
                while (Peek() == "+" || Peek() == "-")
                {
                    string op = Next();
                    double right = ToNumber(Multiplicative());
                    left = op == "+" ? ToNumber(left) + right : ToNumber(left) - right;
                }
                return left;
            }

            private object Multiplicative()
            {
                object left = Unary();
                while (Peek() == "*" || Peek() == "/" || Peek() == "%")
                {
                    string op = Next();
                    double a = ToNumber(left);
                    double b = ToNumber(Unary());
                    left = op == "*" ? a * b : op == "/" ? a / b : a - Math.Floor(a / b) * b;
                }
                return left;
            }

            private object Unary()
            {
                if (Accept("not"))
                {
                    return !IsTruthy(Unary());
                }
                if (Accept("-"))
                {
                    return -ToNumber(Unary());
                }
                return Primary();
            }

            private object Primary()
            {
                string token = Next();
                if (token == "(")
                {
                    object value = Expression();
                    Expect(")");
                    return value;
                }
                if (token == "nil")
                {
                    return null;
                }
                if (token == "true" || token == "false")
                {
                    return token == "true";
                }
                if (token[0] == '"')
                {
                    return token.Substring(1);
                }
                if (char.IsDigit(token[0]) || token[0] == '.')
                {
                    // Hexadecimal numbers such as 0x10 do not parse here and throw, while Lua
                    // reads 0x10 as 16.
                    return double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                if (token == "Variable" && (Peek() == "[" || Peek() == "."))
                {
                    return Variables.TryGetValue(VariableKey(), out object value) ? value : null;
                }
                if (IsName(token))
                {
                    return Globals.TryGetValue(token, out object value) ? value : null;
                }
                throw new FormatException("unexpected '" + token + "'");
            }

            private static double ToNumber(object value)
            {
                if (value is double d)
                {
                    return d;
                }
                if (value is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsed))
                {
                    return parsed;
                }
                throw new InvalidOperationException("attempt to perform arithmetic on a " + TypeName(value) + " value");
            }

            private static string TypeName(object value)
            {
                return value == null ? "nil" : value is bool ? "boolean" : value is double ? "number" : "string";
            }

            private static bool IsName(string token)
            {
                return token.Length > 0 && (char.IsLetter(token[0]) || token[0] == '_');
            }

            private string Peek()
            {
                return _pos < _tokens.Count ? _tokens[_pos] : "";
            }

            private string Next()
            {
                if (_pos >= _tokens.Count)
                {
                    throw new FormatException("unexpected end of code");
                }
                return _tokens[_pos++];
            }

            private bool Accept(string token)
            {
                if (Peek() == token && _pos < _tokens.Count)
                {
                    _pos++;
                    return true;
                }
                return false;
            }

            private void Expect(string token)
            {
                if (!Accept(token))
                {
                    throw new FormatException("'" + token + "' expected near '" + Peek() + "'");
                }
            }

            /// <summary>Splits the code into tokens; a string token is kept as '"' followed by its text.</summary>
            private void Tokenize(string code)
            {
                int i = 0;
                while (i < code.Length)
                {
                    char c = code[i];
                    if (char.IsWhiteSpace(c))
                    {
                        i++;
                    }
                    else if (c == '-' && i + 1 < code.Length && code[i + 1] == '-')
                    {
                        // A comment always ends at the line break, even when it opens with --[[,
                        // whereas Lua carries such a block comment on to its closing ]].
                        while (i < code.Length && code[i] != '\n')
                        {
                            i++;
                        }
                    }
                    else if (c == '"' || c == '\'')
                    {
                        var text = new StringBuilder("\"");
                        i++;
                        while (i < code.Length && code[i] != c)
                        {
                            if (code[i] == '\\' && i + 1 < code.Length)
                            {
                                i++;
                                // Only \n becomes a control character, and any other escaped
                                // character is kept as it is. So \t gives t and \65 gives 65,
                                // where Lua gives a tab and a character code.
                                text.Append(code[i] == 'n' ? '\n' : code[i]);
                            }
                            else
                            {
                                text.Append(code[i]);
                            }
                            i++;
                        }
                        if (i >= code.Length)
                        {
                            throw new FormatException("unfinished string");
                        }
                        i++;
                        _tokens.Add(text.ToString());
                    }
                    else if (char.IsDigit(c) || (c == '.' && i + 1 < code.Length && char.IsDigit(code[i + 1])))
                    {
                        int start = i;
                        while (i < code.Length && (char.IsLetterOrDigit(code[i]) || code[i] == '.'
                            || ((code[i] == '-' || code[i] == '+') && (code[i - 1] == 'e' || code[i - 1] == 'E'))))
                        {
                            i++;
                        }
                        _tokens.Add(code.Substring(start, i - start));
                    }
                    else if (char.IsLetter(c) || c == '_')
                    {
                        int start = i;
                        while (i < code.Length && (char.IsLetterOrDigit(code[i]) || code[i] == '_'))
                        {
                            i++;
                        }
                        _tokens.Add(code.Substring(start, i - start));
                    }
                    else
                    {
                        string two = i + 1 < code.Length ? code.Substring(i, 2) : "";
                        if (two == "==" || two == "~=" || two == "<=" || two == ">=" || two == "..")
                        {
                            _tokens.Add(two);
                            i += 2;
                        }
                        else if ("=<>+-*/%()[];,.".IndexOf(c) >= 0)
                        {
                            _tokens.Add(c.ToString());
                            i++;
                        }
                        else
                        {
                            // The ^ and # operators, braces and colons are not tokens here and end
                            // up at this throw, though Lua accepts them.
                            throw new FormatException("unexpected symbol '" + c + "'");
                        }
                    }
                }
            }
        }
    }
}
