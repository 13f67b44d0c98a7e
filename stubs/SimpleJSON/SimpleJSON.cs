// Stand-in for the SimpleJSON library (parses and writes JSON).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON {

	public class JSONNode : IEnumerable {

		public virtual JSONNode this[string key] { get { return null; } set { } }
		public virtual JSONNode this[int index] { get { return null; } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual IEnumerable<JSONNode> Childs { get { yield break; } }

		public virtual void Add(string key, JSONNode item) { }
		public void Add(JSONNode item) { Add(null, item); }
		public virtual JSONNode Remove(string key) { return null; }
		public virtual bool HasKey(string key) { return false; }
		public virtual IEnumerator GetEnumerator() { return Childs.GetEnumerator(); }

		public virtual JSONArray AsArray { get { return this as JSONArray; } }
		public virtual JSONClass AsObject { get { return this as JSONClass; } }
		public double AsDouble {
			get {
				double v;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
			}
		}
		public float AsFloat { get { return (float)AsDouble; } }
		public int AsInt { get { return (int)AsDouble; } }
		public bool AsBool {
			get {
				bool v;
				// A value other than true or false counts as true only if it parses as a nonzero
				// number, so "yes" gives false here; SimpleJSON treats any nonempty value as true.
				return bool.TryParse(Value, out v) ? v : AsDouble != 0;
			}
		}

		public static implicit operator JSONNode(string s) { return new JSONData(s); }
		public static implicit operator JSONNode(int n) { return new JSONData(n.ToString(CultureInfo.InvariantCulture), true); }
		public static implicit operator JSONNode(float n) { return new JSONData(n.ToString("R", CultureInfo.InvariantCulture), true); }
		public static implicit operator JSONNode(double n) { return new JSONData(n.ToString("R", CultureInfo.InvariantCulture), true); }
		public static implicit operator JSONNode(bool b) { return new JSONData(b ? "true" : "false", true); }
		public static implicit operator string(JSONNode d) { return ReferenceEquals(d, null) ? null : d.Value; }

		public static bool operator ==(JSONNode a, object b) {
			if (b == null && a is JSONLazy) return true;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object o) { return this == o; }
		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() {
			var sb = new StringBuilder();
			Write(sb, -1);
			return sb.ToString();
		}

		public string ToJSON(int prefix) {
			var sb = new StringBuilder();
			Write(sb, prefix);
			return sb.ToString();
		}

		internal virtual void Write(StringBuilder sb, int indent) { sb.Append("null"); }

		internal static void Quote(StringBuilder sb, string s) {
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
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

		internal static void Line(StringBuilder sb, int indent) {
			if (indent < 0) return;
			sb.Append('\n').Append('\t', indent);
		}

		internal void WriteList(StringBuilder sb, int indent, char open, char close, IEnumerable<KeyValuePair<string,JSONNode>> items) {
			int inner = indent < 0 ? -1 : indent + 1;
			bool first = true;
			sb.Append(open);
			foreach (var kv in items) {
				if (!first) sb.Append(',');
				first = false;
				Line(sb, inner);
				if (kv.Key != null) {
					Quote(sb, kv.Key);
					sb.Append(indent < 0 ? ":" : ": ");
				}
				if (ReferenceEquals(kv.Value, null)) sb.Append("null");
				else kv.Value.Write(sb, inner);
			}
			if (!first) Line(sb, indent);
			sb.Append(close);
		}
	}

	public class JSONData : JSONNode {

		string data;
		bool raw;

		public JSONData(string data) { this.data = data; }
		internal JSONData(string data, bool raw) { this.data = data; this.raw = raw; }

		public override string Value { get { return data ?? ""; } set { data = value; raw = false; } }

		internal override void Write(StringBuilder sb, int indent) {
			if (raw) sb.Append(data ?? "null");
			else Quote(sb, Value);
		}
	}

	public class JSONClass : JSONNode {

		Dictionary<string,JSONNode> dict = new Dictionary<string,JSONNode>();

		public override JSONNode this[string key] {
			get {
				JSONNode node;
				return dict.TryGetValue(key, out node) ? node : new JSONLazy(this, key);
			}
			set { dict[key] = value; }
		}

		public override int Count { get { return dict.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return dict.Values; } }
		public override bool HasKey(string key) { return dict.ContainsKey(key); }

		public override void Add(string key, JSONNode item) {
			dict[key ?? Guid.NewGuid().ToString()] = item;
		}

		public override JSONNode Remove(string key) {
			JSONNode node;
			if (!dict.TryGetValue(key, out node)) return null;
			dict.Remove(key);
			return node;
		}

		public override IEnumerator GetEnumerator() {
			foreach (var kv in dict) yield return kv;
		}

		internal override void Write(StringBuilder sb, int indent) { WriteList(sb, indent, '{', '}', dict); }
	}

	public class JSONArray : JSONNode {

		List<JSONNode> list = new List<JSONNode>();

		public override JSONNode this[int index] {
			get { return index >= 0 && index < list.Count ? list[index] : new JSONLazy(this, null); }
			set {
				if (index >= 0 && index < list.Count) list[index] = value;
				else list.Add(value);
			}
		}

		public override JSONNode this[string key] { get { return new JSONLazy(this, null); } set { list.Add(value); } }
		public override int Count { get { return list.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return list; } }
		public override void Add(string key, JSONNode item) { list.Add(item); }

		internal override void Write(StringBuilder sb, int indent) {
			var items = new List<KeyValuePair<string,JSONNode>>();
			foreach (var n in list) items.Add(new KeyValuePair<string,JSONNode>(null, n));
			WriteList(sb, indent, '[', ']', items);
		}
	}

	class JSONLazy : JSONNode {

		JSONNode parent, made;
		string key;

		public JSONLazy(JSONNode parent, string key) {
			this.parent = parent;
			this.key = key;
		}

		T Make<T>(T node) where T : JSONNode {
			if (made is T) return (T)made;
			made = node;
			parent.Add(key, node);
			return node;
		}

		public override JSONNode this[string k] {
			get { return made != null ? made[k] : new JSONLazy(this, k); }
			set { Make(new JSONClass())[k] = value; }
		}

		public override JSONNode this[int i] {
			get { return made != null ? made[i] : new JSONLazy(this, null); }
			set { Make(new JSONArray()).Add(value); }
		}

		public override string Value { get { return made != null ? made.Value : ""; } set { Make(new JSONData(value)); } }
		public override JSONArray AsArray { get { return Make(new JSONArray()); } }
		public override JSONClass AsObject { get { return Make(new JSONClass()); } }

		public override void Add(string k, JSONNode item) {
			if (k == null) Make(new JSONArray()).Add(item);
			else Make(new JSONClass()).Add(k, item);
		}
	}

	public static class JSON {

		public static JSONNode Parse(string aJSON) {
			int i = 0;
			aJSON = aJSON ?? "";
			var node = Read(aJSON, ref i);
			Skip(aJSON, ref i);
			if (i < aJSON.Length) throw Error(aJSON, i);
			return node;
		}

		static Exception Error(string s, int i) {
			return new FormatException(i < s.Length ? "JSON: unexpected '" + s[i] + "' at " + i : "JSON: unexpected end");
		}

		static void Skip(string s, ref int i) {
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}

		static char Next(string s, ref int i) {
			Skip(s, ref i);
			if (i >= s.Length) throw Error(s, i);
			return s[i++];
		}

		static JSONNode Read(string s, ref int i) {
			char c = Next(s, ref i);
			if (c == '{' || c == '[') {
				JSONNode node = c == '{' ? (JSONNode)new JSONClass() : new JSONArray();
				char close = c == '{' ? '}' : ']';
				Skip(s, ref i);
				if (i < s.Length && s[i] == close) {
					i++;
					return node;
				}
				char sep;
				do {
					string key = null;
					if (close == '}') {
						// Keys must be quoted here, and bare words other than null, true, false
						// and numbers throw below; SimpleJSON's own parser accepts unquoted tokens
						// as text.
						if (Next(s, ref i) != '"') throw Error(s, i - 1);
						key = ReadString(s, ref i);
						if (Next(s, ref i) != ':') throw Error(s, i - 1);
					}
					node.Add(key, Read(s, ref i));
					sep = Next(s, ref i);
				} while (sep == ',');
				if (sep != close) throw Error(s, i - 1);
				return node;
			}
			if (c == '"') return new JSONData(ReadString(s, ref i));
			int start = --i;
			while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.')) i++;
			string token = s.Substring(start, i - start);
			double d;
			if (token == "null") return new JSONData(null, true);
			if (token == "true" || token == "false" || double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new JSONData(token, true);
			throw Error(s, start);
		}

		static string ReadString(string s, ref int i) {
			var sb = new StringBuilder();
			while (true) {
				if (i >= s.Length) throw Error(s, i);
				char c = s[i++];
				if (c == '"') return sb.ToString();
				if (c != '\\') {
					sb.Append(c);
					continue;
				}
				if (i >= s.Length) throw Error(s, i);
				c = s[i++];
				switch (c) {
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'u':
					if (i + 4 > s.Length) throw Error(s, i);
					sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber));
					i += 4;
					break;
				default: sb.Append(c); break;
				}
			}
		}
	}
}
