// Stand-in for part of the game engine (UnityEngine): JSON of an object's serialized fields (a small writer and parser).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            if (obj is Object && !(obj is MonoBehaviour) && !(obj is ScriptableObject))
            {
                throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            }
            var sb = new StringBuilder();
            WriteObject(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            object target = Serializer.New(type);
            Serializer.FillDefaults(target, 0);
            return Fill(target, Parse(json), type, 0);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            // A null objectToOverwrite returns quietly in this stub, unlike Unity, which throws
            // ArgumentNullException; the stub also skips Unity's check that rejects engine objects
            // other than MonoBehaviour and ScriptableObject.
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null)
            {
                return;
            }
            Fill(objectToOverwrite, Parse(json), objectToOverwrite.GetType(), 0);
        }

        // ---- writer ----

        static void Indent(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty)
            {
                sb.Append('\n').Append(' ', depth * 4);
            }
        }

        static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int depth)
        {
            obj = obj ?? DefaultInstance(type);
            if (obj == null)
            {
                sb.Append("{}");
                return;
            }
            sb.Append('{');
            bool first = true;
            foreach (var f in JsonFields(type))
            {
                if (!first)
                {
                    sb.Append(',');
                }
                first = false;
                Indent(sb, pretty, depth + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
            }
            if (!first)
            {
                Indent(sb, pretty, depth);
            }
            sb.Append('}');
        }

        static FieldInfo[] JsonFields(Type t)
        {
            if (Serializer.IsEngine(t) && t.IsValueType)
            {
                return t.GetFields(BindingFlags.Instance | BindingFlags.Public);
            }
            return Serializer.Fields(t);
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                sb.Append(pretty ? "{\n" + new string(' ', depth * 4 + 4) + "\"instanceID\": " : "{\"instanceID\":");
                sb.Append(v is Object o && o ? o.GetInstanceID() : 0);
                Indent(sb, pretty, depth);
                sb.Append('}');
            }
            else if (t == typeof(string))
            {
                WriteString(sb, (string)v ?? "");
            }
            else if (t == typeof(bool))
            {
                sb.Append((bool)v ? "true" : "false");
            }
            else if (t.IsEnum)
            {
                sb.Append(Convert.ToInt64(v, Inv).ToString(Inv));
            }
            else if (t == typeof(float))
            {
                sb.Append(((float)v).ToString("R", Inv));
            }
            else if (t == typeof(double))
            {
                sb.Append(((double)v).ToString("R", Inv));
            }
            else if (t == typeof(char))
            {
                sb.Append((int)(char)v);
            }
            else if (t.IsPrimitive)
            {
                sb.Append(Convert.ToString(v, Inv));
            }
            else if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                if (v != null)
                {
                    foreach (var e in (IEnumerable)v)
                    {
                        if (!first)
                        {
                            sb.Append(',');
                        }
                        first = false;
                        Indent(sb, pretty, depth + 1);
                        WriteValue(sb, e, et, pretty, depth + 1);
                    }
                }
                if (!first)
                {
                    Indent(sb, pretty, depth);
                }
                sb.Append(']');
            }
            else if (depth > 10)
            {
                sb.Append("{}");
            }
            else
            {
                WriteObject(sb, v, v?.GetType() ?? t, pretty, depth);
            }
        }

        static void WriteString(StringBuilder sb, string s)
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
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20)
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }

        // ---- binding parsed values to fields ----

        static object Fill(object target, object json, Type type, int depth)
        {
            if (!(json is Dictionary<string, object> map) || depth > 10)
            {
                return target;
            }
            foreach (var f in JsonFields(type))
            {
                if (map.TryGetValue(f.Name, out var jv))
                {
                    f.SetValue(target, ConvertValue(jv, f.FieldType, f.GetValue(target), depth + 1));
                }
            }
            return target;
        }

        static object ConvertValue(object jv, Type t, object current, int depth)
        {
            try
            {
                if (typeof(Object).IsAssignableFrom(t))
                {
                    if (jv is Dictionary<string, object> m && m.TryGetValue("instanceID", out var id))
                    {
                        var find = typeof(Object).GetMethod("FindObjectFromInstanceID", BindingFlags.Static | BindingFlags.NonPublic);
                        var o = find.Invoke(null, new object[] { (int)Number(id) }) as Object;
                        return t.IsInstanceOfType(o) ? o : null;
                    }
                    return null;
                }
                if (t == typeof(string))
                {
                    return jv as string ?? (jv == null ? "" : Convert.ToString(jv, Inv));
                }
                if (t == typeof(bool))
                {
                    return jv is bool b ? b : Number(jv) != 0;
                }
                if (t.IsEnum)
                {
                    return jv is string s && !IsNumeric(s) ? Enum.Parse(t, s) : Enum.ToObject(t, (long)Number(jv));
                }
                if (t.IsPrimitive)
                {
                    if (jv is string raw && (t == typeof(long) || t == typeof(ulong)))
                    {
                        return t == typeof(long) ? (object)long.Parse(raw, NumberStyles.Float, Inv) : ulong.Parse(raw, NumberStyles.Float, Inv);
                    }
                    return Convert.ChangeType(t == typeof(float) || t == typeof(double) ? Number(jv) : Math.Round(Number(jv)), t, Inv);
                }
                if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var items = jv as List<object> ?? new List<object>();
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                    foreach (var item in items)
                    {
                        object fresh = et.IsValueType ? Activator.CreateInstance(et) : DefaultInstance(et);
                        list.Add(ConvertValue(item, et, fresh, depth + 1));
                    }
                    if (!t.IsArray)
                    {
                        return list;
                    }
                    var arr = Array.CreateInstance(et, list.Count);
                    list.CopyTo(arr, 0);
                    return arr;
                }
                object target = current ?? DefaultInstance(t);
                return target == null ? null : Fill(target, jv, target.GetType(), depth);
            }
            catch (Exception)
            {
                return current;
            }
        }

        static object DefaultInstance(Type t)
        {
            if (t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface)
            {
                return null;
            }
            var o = Serializer.New(t);
            if (!Serializer.IsEngine(t))
            {
                Serializer.FillDefaults(o, 0);
            }
            return o;
        }

        static bool IsNumeric(string s) => double.TryParse(s, NumberStyles.Float, Inv, out _);

        static double Number(object jv) =>
            jv is string s ? double.Parse(s, NumberStyles.Float, Inv) : jv is bool b ? (b ? 1 : 0) : jv == null ? 0 : Convert.ToDouble(jv, Inv);

        // ---- parser: objects -> Dictionary, arrays -> List, numbers -> their text, strings, bools, null ----

        static object Parse(string json)
        {
            int i = 0;
            return ParseValue(json, ref i);
        }

        static void Skip(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
            {
                i++;
            }
        }

        static object ParseValue(string s, ref int i)
        {
            Skip(s, ref i);
            if (i >= s.Length)
            {
                throw new ArgumentException("JSON parse error: unexpected end.");
            }
            char c = s[i];
            if (c == '{')
            {
                var map = new Dictionary<string, object>();
                i++;
                Skip(s, ref i);
                if (i < s.Length && s[i] == '}')
                {
                    i++;
                    return map;
                }
                while (true)
                {
                    Skip(s, ref i);
                    string key = ParseString(s, ref i);
                    Skip(s, ref i);
                    Expect(s, ref i, ':');
                    map[key] = ParseValue(s, ref i);
                    Skip(s, ref i);
                    if (i < s.Length && s[i] == ',')
                    {
                        i++;
                        continue;
                    }
                    Expect(s, ref i, '}');
                    return map;
                }
            }
            if (c == '[')
            {
                var list = new List<object>();
                i++;
                Skip(s, ref i);
                if (i < s.Length && s[i] == ']')
                {
                    i++;
                    return list;
                }
                while (true)
                {
                    list.Add(ParseValue(s, ref i));
                    Skip(s, ref i);
                    if (i < s.Length && s[i] == ',')
                    {
                        i++;
                        continue;
                    }
                    Expect(s, ref i, ']');
                    return list;
                }
            }
            if (c == '"')
            {
                return ParseString(s, ref i);
            }
            int start = i;
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.'))
            {
                i++;
            }
            string word = s.Substring(start, i - start);
            switch (word)
            {
                case "true": return true;
                case "false": return false;
                case "null": return null;
            }
            if (word.Length == 0 || !IsNumeric(word))
            {
                throw new ArgumentException("JSON parse error: unexpected '" + c + "' at " + start + ".");
            }
            return word;
        }

        static void Expect(string s, ref int i, char c)
        {
            if (i >= s.Length || s[i] != c)
            {
                throw new ArgumentException("JSON parse error: expected '" + c + "' at " + i + ".");
            }
            i++;
        }

        static string ParseString(string s, ref int i)
        {
            Expect(s, ref i, '"');
            var sb = new StringBuilder();
            while (i < s.Length && s[i] != '"')
            {
                char c = s[i++];
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
                    default: sb.Append(e); break;
                }
            }
            Expect(s, ref i, '"');
            return sb.ToString();
        }
    }
}
