/*
 * Converts objects to and from JSON text in two stages. ToTree reads the attributed fields by
 * reflection into a tree of Dictionary, List and scalar values, and Write prints that tree. In the
 * other direction, Parser builds the same kind of tree from text and FromTree fills a new instance
 * of the target type field by field. Format reuses Parser and Write to re-indent text, and
 * Duplicate makes a deep copy by a round trip. Each Parser keeps its own position, so no state is
 * shared between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Torlara.Utils
{
    /// <summary>
    /// Names the JSON key of a field. The type given with it is the field's own, so it is not kept.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal abstract class JSONAttribute : Attribute
    {
        /// <summary>
        /// Used as the dictionary key in both directions. If two fields of one class share a key,
        /// Serialize keeps the later field in reflection order and Deserialize gives the value to
        /// both.
        /// </summary>
        internal string key;

        protected JSONAttribute(string key)
        {
            this.key = key;
        }
    }

    internal class JSONItemAttribute : JSONAttribute
    {
        internal JSONItemAttribute(string key, Type type) : base(key) { }
    }

    internal class JSONObjectAttribute : JSONAttribute
    {
        internal JSONObjectAttribute(string key, Type type) : base(key) { }
    }

    internal class JSONArrayAttribute : JSONAttribute
    {
        internal JSONArrayAttribute(string key, Type type) : base(key) { }
    }

    /// <summary>
    /// JSON for the classes whose fields carry JSONItem, JSONObject or JSONArray. Fields without
    /// one are left out; keys missing from the text keep the field's initial value.
    /// </summary>
    internal static class JSON
    {
        internal static string Serialize(object o)
        {
            var sb = new StringBuilder();
            // An indent of -1 selects compact output with no whitespace, e.g.
            // {"a":1,"b":[true,null]}.
            Write(ToTree(o), sb, -1);
            return sb.ToString();
        }

        /// <summary>
        /// Throws on text that is not JSON or does not fit T.
        /// </summary>
        internal static T Deserialize<T>(string json)
        {
            // Parser returns every number as a decimal, so the numeric type of each field is
            // decided by FromTree's conversion.
            return (T)FromTree(new Parser(json).Document(), typeof(T));
        }

        internal static T Duplicate<T>(T o)
        {
            // Only attributed fields take part, so in the copy every other field keeps the value
            // its constructor gives it.
            return Deserialize<T>(Serialize(o));
        }

        /// <summary>
        /// Indented copy of the text, or the text itself if it is not JSON.
        /// </summary>
        internal static string Format(string json)
        {
            try
            {
                var sb = new StringBuilder();
                Write(new Parser(json).Document(), sb, 0);
                return sb.ToString();
            }
            catch (Exception)
            {
                // Any failure ends here, including a null string, which then comes back as null.
                return json;
            }
        }

        private static object ToTree(object o)
        {
            // Strings, bools and formattable values, which include the numeric types, stay as
            // leaves for Write to print.
            if (o == null || o is string || o is bool || o is IFormattable)
                return o;

            // Arrays and List<T> both implement IList and become List<object>. Other collections
            // fall through to the field walk below.
            var list = o as IList;
            if (list != null)
            {
                var items = new List<object>();
                foreach (object item in list)
                    items.Add(ToTree(item));
                return items;
            }

            var dict = new Dictionary<string, object>();
            // NonPublic finds the type's own private fields but not private fields declared in
            // base classes.
            foreach (FieldInfo field in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Asking for the base attribute type finds any of the three kinds. It throws
                // AmbiguousMatchException if one field carries two of them.
                var attr = (JSONAttribute)Attribute.GetCustomAttribute(field, typeof(JSONAttribute));
                if (attr != null)
                    dict[attr.key] = ToTree(field.GetValue(o));
            }
            return dict;
        }

        private static object FromTree(object node, Type type)
        {
            if (node == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;

            if (type.IsArray)
            {
                // A node that is not a list throws InvalidCastException, which Deserialize passes
                // on.
                var items = (List<object>)node;
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                    array.SetValue(FromTree(items[i], type.GetElementType()), i);
                return array;
            }

            if (type == typeof(string))
            {
                // A string field also accepts bools and numbers. A number keeps the scale it had
                // in the text, so 1.50 gives "1.50".
                if (node is bool) return (bool)node ? "true" : "false";
                if (node is decimal) return ((decimal)node).ToString(CultureInfo.InvariantCulture);
                return (string)node;
            }

            // Converts the parsed decimal or bool to the field's type. For example, 2.5 in an int
            // field gives 2, since Convert rounds to even, and a value outside the type's range
            // throws OverflowException.
            if (type.IsPrimitive)
                return Convert.ChangeType(node, type, CultureInfo.InvariantCulture);

            var dict = (Dictionary<string, object>)node;
            // Passing true allows a private parameterless constructor. Its field initializers run,
            // which is why keys missing from the text keep the initial values.
            object o = Activator.CreateInstance(type, true);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attr = (JSONAttribute)Attribute.GetCustomAttribute(field, typeof(JSONAttribute));
                object value;
                // Keys in the text that match no attributed field are ignored.
                if (attr != null && dict.TryGetValue(attr.key, out value))
                    field.SetValue(o, FromTree(value, field.FieldType));
            }
            return o;
        }

        /// <summary>
        /// Writes compact text for indent -1, else indented text starting at that depth.
        /// </summary>
        private static void Write(object node, StringBuilder sb, int indent)
        {
            if (node == null)
                sb.Append("null");
            else if (node is string)
                WriteString((string)node, sb);
            else if (node is bool)
                sb.Append((bool)node ? "true" : "false");
            else if (node is float || node is double)
                sb.Append(((IFormattable)node).ToString("R", CultureInfo.InvariantCulture));
            else if (node is IFormattable)
                sb.Append(((IFormattable)node).ToString(null, CultureInfo.InvariantCulture));
            else if (node is Dictionary<string, object>)
            {
                var dict = (Dictionary<string, object>)node;
                sb.Append('{');
                // n makes the comma go before every entry but the first. An empty object prints as
                // {} with no line break.
                int n = 0;
                foreach (var pair in dict)
                {
                    if (n++ > 0) sb.Append(',');
                    NewLine(sb, indent, 1);
                    WriteString(pair.Key, sb);
                    // Indented output puts a space on each side of the colon, e.g. "a" : 1.
                    sb.Append(indent < 0 ? ":" : " : ");
                    Write(pair.Value, sb, indent < 0 ? -1 : indent + 1);
                }
                if (n > 0) NewLine(sb, indent, 0);
                sb.Append('}');
            }
            else
            {
                // Trees from ToTree and Parser hold only dictionaries, lists and scalars, so
                // anything left at this point is a list.
                var items = (List<object>)node;
                sb.Append('[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    NewLine(sb, indent, 1);
                    Write(items[i], sb, indent < 0 ? -1 : indent + 1);
                }
                if (items.Count > 0) NewLine(sb, indent, 0);
                sb.Append(']');
            }
        }

        private static void NewLine(StringBuilder sb, int indent, int extra)
        {
            // Writing {"a":[1]} at indent 0 gives {, then a newline with 2 spaces, "a" : [, a
            // newline with 4 spaces, 1, a newline with 2 spaces, ], a newline, and }.
            if (indent >= 0)
                sb.Append('\n').Append(' ', 2 * (indent + extra));
        }

        private static void WriteString(string s, StringBuilder sb)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        /// <summary>
        /// Reads text into Dictionary (objects), List (arrays), string, decimal, bool and null.
        /// </summary>
        private class Parser
        {
            private readonly string s;
            private int i;

            internal Parser(string s)
            {
                this.s = s;
            }

            internal object Document()
            {
                object value = Value();
                Skip();
                // The whole text must be one value, so anything after it other than whitespace,
                // e.g. the 2 in "1 2", throws.
                if (i != s.Length)
                    throw Fail();
                return value;
            }

            private object Value()
            {
                Skip();
                char c = Peek();
                if (c == '{') return Object();
                if (c == '[') return Array();
                if (c == '"') return String();
                // Literals are matched as a prefix only. Letters that follow, as in "truex", make
                // the next Expect or the end check fail.
                if (Word("true")) return true;
                if (Word("false")) return false;
                if (Word("null")) return null;

                int start = i;
                // Any run of sign, digit, dot and exponent characters is handed to decimal.Parse,
                // which decides whether it is valid. "1.5e3" gives 1500, "-" throws
                // FormatException, and 1e30, beyond decimal's range, throws OverflowException.
                while (i < s.Length && "+-.0123456789eE".IndexOf(s[i]) >= 0)
                    i++;
                if (start == i)
                    throw Fail();
                return decimal.Parse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            private Dictionary<string, object> Object()
            {
                var dict = new Dictionary<string, object>();
                // Steps over the opening brace, which Value has already seen with Peek.
                i++;
                Skip();
                if (Peek() == '}') { i++; return dict; }
                while (true)
                {
                    Skip();
                    string key = String();
                    Skip();
                    Expect(':');
                    // A repeated key keeps its last value.
                    dict[key] = Value();
                    Skip();
                    // A trailing comma, as in {"a":1,}, fails because String then expects a quote
                    // and finds a brace.
                    if (Peek() == ',') { i++; continue; }
                    Expect('}');
                    return dict;
                }
            }

            private List<object> Array()
            {
                var list = new List<object>();
                i++;
                Skip();
                if (Peek() == ']') { i++; return list; }
                while (true)
                {
                    // A trailing comma in an array fails in Value, which finds neither a literal
                    // nor a number.
                    list.Add(Value());
                    Skip();
                    if (Peek() == ',') { i++; continue; }
                    Expect(']');
                    return list;
                }
            }

            private string String()
            {
                Expect('"');
                var sb = new StringBuilder();
                while (true)
                {
                    char c = Peek();
                    i++;
                    // Raw control characters between the quotes are accepted as they are. Text
                    // that ends before the closing quote throws through Peek.
                    if (c == '"')
                        return sb.ToString();
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    char e = Peek();
                    i++;
                    switch (e)
                    {
                        case '"': case '\\': case '/': sb.Append(e); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            // Takes exactly the next four characters as hex. A surrogate pair
                            // arrives as two escapes, appended one char each, so the pair is
                            // rebuilt.
                            sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber));
                            i += 4;
                            break;
                        default: throw Fail();
                    }
                }
            }

            private bool Word(string word)
            {
                // Near the end of the text the compared part is shorter than the word, so the
                // comparison is non-zero and no match is reported.
                if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0)
                    return false;
                i += word.Length;
                return true;
            }

            private void Expect(char c)
            {
                if (Peek() != c)
                    throw Fail();
                i++;
            }

            private char Peek()
            {
                // Every read passes through this check, so text that ends too early throws
                // FormatException with the position equal to the text length.
                if (i >= s.Length)
                    throw Fail();
                return s[i];
            }

            private void Skip()
            {
                while (i < s.Length && char.IsWhiteSpace(s[i]))
                    i++;
            }

            private FormatException Fail()
            {
                // The position is the zero-based index of the character where reading stopped.
                return new FormatException("Malformed JSON at position " + i);
            }
        }
    }
}
