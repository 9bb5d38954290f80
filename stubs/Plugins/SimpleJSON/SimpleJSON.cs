// Stand-in for the third-party SimpleJSON plug-in, written from the project's callers in src/
// (not from the plug-in's source). It parses JSON text into a tree of JSONNode values, reads it by
// key or index, enumerates it, converts leaves to and from string/int/float/double/bool, builds
// objects with JSONObject.Add, and writes compact JSON text back with ToString().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>Entry point: JSON.Parse(text).</summary>
    public static class JSON
    {
        /// <summary>
        /// Parses JSON text. Returns null for null, empty or blank input; a JSON null (or a missing
        /// member read later) is a node that compares equal to null. Malformed text throws
        /// FormatException.
        /// </summary>
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            return new JSONReader(text).ReadDocument();
        }
    }

    /// <summary>
    /// A JSON value. Reading a missing key or index gives a null-like node (== null is true,
    /// Count is 0, further indexing gives null-like nodes again), so chained reads never throw.
    /// </summary>
    public abstract class JSONNode
    {
        internal static readonly JSONNode Missing = new JSONNull();
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>The member with this key (objects only), or a null-like node.</summary>
        public virtual JSONNode this[string key] { get { return Missing; } }

        /// <summary>The element at this index (arrays; objects in key order), or a null-like node.</summary>
        public virtual JSONNode this[int index] { get { return Missing; } }

        /// <summary>Members of an object or elements of an array; 0 for anything else.</summary>
        public virtual int Count { get { return 0; } }

        /// <summary>
        /// Raw text of a leaf: a string's own characters (unquoted), a number's digits,
        /// "true"/"false"; JSON text for objects and arrays; null for null-like nodes.
        /// </summary>
        public virtual string Value { get { return ToString(); } }

        internal virtual bool IsNullLike { get { return false; } }
        internal virtual bool IsContainer { get { return false; } }

        /// <summary>Adds or replaces a member (objects) or appends (arrays); ignored elsewhere.</summary>
        public virtual void Add(string key, JSONNode value) { }

        /// <summary>Pairs of key and value: object members, or array elements keyed by index.</summary>
        public virtual IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            yield break;
        }

        /// <summary>Compact JSON text.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }

        internal abstract void WriteTo(StringBuilder sb);

        // ---- conversions from C# values ----
        public static implicit operator JSONNode(string s) { return s == null ? Missing : new JSONString(s); }
        public static implicit operator JSONNode(int n) { return new JSONNumber(n.ToString(Inv)); }
        public static implicit operator JSONNode(float n) { return JSONNumber.FromDouble(n, n.ToString("R", Inv)); }
        public static implicit operator JSONNode(double n) { return JSONNumber.FromDouble(n, n.ToString("R", Inv)); }
        public static implicit operator JSONNode(bool b) { return new JSONBool(b); }
        public static implicit operator JSONNode(KeyValuePair<string, JSONNode> pair) { return pair.Value; }

        // ---- conversions to C# values ----
        public static implicit operator string(JSONNode node)
        {
            return IsNull(node) ? null : node.Value;
        }

        public static implicit operator double(JSONNode node)
        {
            if (IsNull(node) || node.IsContainer) return 0;
            if (node is JSONBool b) return b.Flag ? 1 : 0;
            double d;
            return double.TryParse(node.Value.Trim(), NumberStyles.Float, Inv, out d) ? d : 0;
        }

        public static implicit operator float(JSONNode node) { return (float)(double)node; }

        public static implicit operator int(JSONNode node)
        {
            if (!IsNull(node) && !node.IsContainer && !(node is JSONBool))
            {
                int i;
                if (int.TryParse(node.Value.Trim(), NumberStyles.Integer, Inv, out i)) return i;
            }
            return (int)(double)node;
        }

        public static implicit operator bool(JSONNode node)
        {
            if (IsNull(node) || node.IsContainer) return false;
            if (node is JSONBool b) return b.Flag;
            bool flag;
            if (bool.TryParse(node.Value.Trim(), out flag)) return flag;
            return (double)node != 0;
        }

        // ---- equality by value ----
        public static bool operator ==(JSONNode a, object b) { return ValueEquals(a, b); }
        public static bool operator !=(JSONNode a, object b) { return !ValueEquals(a, b); }

        public override bool Equals(object obj) { return ValueEquals(this, obj); }
        public override int GetHashCode() { return IsContainer ? base.GetHashCode() : (Value ?? "").GetHashCode(); }

        static bool IsNull(JSONNode node) { return ReferenceEquals(node, null) || node.IsNullLike; }

        // Null-like nodes equal null and each other; leaves compare by their raw text (a string
        // node "5" equals a number node 5 and the string "5"); objects and arrays by identity.
        static bool ValueEquals(JSONNode a, object b)
        {
            JSONNode bn = b as JSONNode;
            bool aNull = IsNull(a), bNull = b == null || (!ReferenceEquals(bn, null) && bn.IsNullLike);
            if (aNull || bNull) return aNull && bNull;
            if (ReferenceEquals(a, b)) return true;
            if (a.IsContainer) return false;
            string other;
            if (!ReferenceEquals(bn, null)) other = bn.IsContainer ? null : bn.Value;
            else if (b is string s) other = s;
            else if (b is bool flag) other = flag ? "true" : "false";
            else if (b is IFormattable f) other = f.ToString(null, Inv);
            else other = b.ToString();
            return other != null && a.Value == other;
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", Inv));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }

    /// <summary>A JSON object: members kept in insertion order, keys unique.</summary>
    public class JSONObject : JSONNode
    {
        readonly List<string> keys = new List<string>();
        readonly Dictionary<string, JSONNode> members = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode value;
                return key != null && members.TryGetValue(key, out value) ? value : Missing;
            }
        }

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < keys.Count ? members[keys[index]] : Missing; }
        }

        public override int Count { get { return keys.Count; } }
        internal override bool IsContainer { get { return true; } }

        /// <summary>Sets the member; an existing key keeps its place and gets the new value.</summary>
        public override void Add(string key, JSONNode value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (ReferenceEquals(value, null)) value = new JSONNull();
            if (!members.ContainsKey(key)) keys.Add(key);
            members[key] = value;
        }

        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            foreach (string key in keys.ToArray())
                yield return new KeyValuePair<string, JSONNode>(key, members[key]);
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < keys.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteString(sb, keys[i]);
                sb.Append(':');
                members[keys[i]].WriteTo(sb);
            }
            sb.Append('}');
        }
    }

    /// <summary>A JSON array.</summary>
    internal sealed class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : Missing; }
        }

        public override int Count { get { return items.Count; } }
        internal override bool IsContainer { get { return true; } }

        /// <summary>Appends the value; the key is not used by arrays.</summary>
        public override void Add(string key, JSONNode value)
        {
            items.Add(ReferenceEquals(value, null) ? new JSONNull() : value);
        }

        public override IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            JSONNode[] snapshot = items.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
                yield return new KeyValuePair<string, JSONNode>(i.ToString(CultureInfo.InvariantCulture), snapshot[i]);
        }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                items[i].WriteTo(sb);
            }
            sb.Append(']');
        }
    }

    internal sealed class JSONString : JSONNode
    {
        readonly string text;
        public JSONString(string text) { this.text = text; }
        public override string Value { get { return text; } }
        internal override void WriteTo(StringBuilder sb) { WriteString(sb, text); }
    }

    /// <summary>A number, kept as its JSON text so parsed numbers are written back unchanged.</summary>
    internal sealed class JSONNumber : JSONNode
    {
        readonly string text;
        public JSONNumber(string text) { this.text = text; }

        // NaN and infinities have no JSON form; they are written as null.
        internal static JSONNode FromDouble(double d, string text)
        {
            return double.IsNaN(d) || double.IsInfinity(d) ? new JSONNull() : new JSONNumber(text);
        }

        public override string Value { get { return text; } }
        internal override void WriteTo(StringBuilder sb) { sb.Append(text); }
    }

    internal sealed class JSONBool : JSONNode
    {
        internal readonly bool Flag;
        public JSONBool(bool flag) { Flag = flag; }
        public override string Value { get { return Flag ? "true" : "false"; } }
        internal override void WriteTo(StringBuilder sb) { sb.Append(Value); }
    }

    /// <summary>JSON null, and also what reading a missing key or index gives.</summary>
    internal sealed class JSONNull : JSONNode
    {
        public override string Value { get { return null; } }
        internal override bool IsNullLike { get { return true; } }
        internal override void WriteTo(StringBuilder sb) { sb.Append("null"); }
    }

    /// <summary>Recursive-descent reader of JSON text (RFC 8259 grammar).</summary>
    internal sealed class JSONReader
    {
        readonly string s;
        int pos;

        public JSONReader(string text) { s = text; }

        public JSONNode ReadDocument()
        {
            if (pos == 0 && s.Length > 0 && s[0] == '\uFEFF') pos = 1;
            JSONNode node = ReadValue();
            SkipSpace();
            if (pos < s.Length) throw Error("unexpected text after the JSON value");
            return node;
        }

        FormatException Error(string what)
        {
            return new FormatException("SimpleJSON: " + what + " at position " + pos);
        }

        void SkipSpace()
        {
            while (pos < s.Length && (s[pos] == ' ' || s[pos] == '\t' || s[pos] == '\n' || s[pos] == '\r')) pos++;
        }

        void Expect(char c)
        {
            SkipSpace();
            if (pos >= s.Length || s[pos] != c) throw Error("expected '" + c + "'");
            pos++;
        }

        JSONNode ReadValue()
        {
            SkipSpace();
            if (pos >= s.Length) throw Error("unexpected end of text");
            char c = s[pos];
            switch (c)
            {
                case '{': return ReadObject();
                case '[': return ReadArray();
                case '"': return new JSONString(ReadString());
                case 't': ReadWord("true"); return new JSONBool(true);
                case 'f': ReadWord("false"); return new JSONBool(false);
                case 'n': ReadWord("null"); return new JSONNull();
                default:
                    if (c == '-' || (c >= '0' && c <= '9')) return ReadNumber();
                    throw Error("unexpected character '" + c + "'");
            }
        }

        void ReadWord(string word)
        {
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) throw Error("expected " + word);
            pos += word.Length;
        }

        JSONNode ReadObject()
        {
            var obj = new JSONObject();
            pos++; // '{'
            SkipSpace();
            if (pos < s.Length && s[pos] == '}') { pos++; return obj; }
            while (true)
            {
                SkipSpace();
                if (pos >= s.Length || s[pos] != '"') throw Error("expected a member name");
                string key = ReadString();
                Expect(':');
                obj.Add(key, ReadValue());
                SkipSpace();
                if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                Expect('}');
                return obj;
            }
        }

        JSONNode ReadArray()
        {
            var array = new JSONArray();
            pos++; // '['
            SkipSpace();
            if (pos < s.Length && s[pos] == ']') { pos++; return array; }
            while (true)
            {
                array.Add(null, ReadValue());
                SkipSpace();
                if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                Expect(']');
                return array;
            }
        }

        string ReadString()
        {
            pos++; // opening quote
            var sb = new StringBuilder();
            while (true)
            {
                if (pos >= s.Length) throw Error("unterminated string");
                char c = s[pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (pos >= s.Length) throw Error("unterminated string");
                char e = s[pos++];
                switch (e)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (pos + 4 > s.Length || !int.TryParse(s.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            throw Error("bad \\u escape");
                        sb.Append((char)code); // surrogate pairs arrive as two escapes, appended in turn
                        pos += 4;
                        break;
                    default: throw Error("bad escape '\\" + e + "'");
                }
            }
        }

        JSONNode ReadNumber()
        {
            int start = pos;
            if (s[pos] == '-') pos++;
            if (pos < s.Length && s[pos] == '0') pos++;
            else if (!Digits()) throw Error("bad number");
            if (pos < s.Length && s[pos] == '.')
            {
                pos++;
                if (!Digits()) throw Error("bad number");
            }
            if (pos < s.Length && (s[pos] == 'e' || s[pos] == 'E'))
            {
                pos++;
                if (pos < s.Length && (s[pos] == '+' || s[pos] == '-')) pos++;
                if (!Digits()) throw Error("bad number");
            }
            return new JSONNumber(s.Substring(start, pos - start));
        }

        bool Digits()
        {
            int start = pos;
            while (pos < s.Length && s[pos] >= '0' && s[pos] <= '9') pos++;
            return pos > start;
        }
    }
}
