/*
 * Reads and writes a flat JSON object whose keys and values are all strings. ParseObject walks the
 * text with one shared index. It keeps string-valued pairs, skips nested objects, and stops at the
 * first token it cannot read, returning the pairs parsed so far. WriteObject writes metadata under
 * keys prefixed with "_", which ParseObject then drops, so metadata never comes back as data.
 * Quote and TryReadString apply matching escapes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ValheimAdminMenu
{
    internal static class FlatJson
    {
        /// <summary>
        /// A number or boolean value makes TryReadString fail and ends parsing. For example,
        /// {"a":"1","b":2,"c":"3"} yields only a. A repeated key keeps its last value, and text not
        /// starting with '{' gives an empty result.
        /// </summary>
        internal static Dictionary<string, string> ParseObject(string json)
        {
            var dict = new Dictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrWhiteSpace(json)) return dict;
            int i = 0;
            SkipWs(json, ref i);
            if (i >= json.Length || json[i] != '{') return dict;
            i++;
            while (i < json.Length)
            {
                SkipWs(json, ref i);
                if (i < json.Length && json[i] == '}') break;
                if (!TryReadString(json, ref i, out string key)) break;
                SkipWs(json, ref i);
                if (i >= json.Length || json[i] != ':') break;
                i++;
                SkipWs(json, ref i);
                if (i < json.Length && json[i] == '{')
                {
                    SkipValue(json, ref i);
                }
                else
                {
                    if (!TryReadString(json, ref i, out string val)) break;
                    if (!string.IsNullOrEmpty(key) && key[0] != '_') dict[key] = val;
                }
                SkipWs(json, ref i);
                if (i < json.Length && json[i] == ',') { i++; continue; }
                if (i < json.Length && json[i] == '}') break;
            }
            return dict;
        }

        /// <summary>
        /// Metadata comes first, each key gaining a "_" prefix. Pairs with an empty key or one
        /// starting with "_" are left out, and null values are written as "". Output has one pair
        /// per line with two-space indents.
        /// </summary>
        internal static string WriteObject(IEnumerable<KeyValuePair<string, string>> pairs,
            IEnumerable<KeyValuePair<string, string>> meta = null)
        {
            var sb = new StringBuilder(4096);
            sb.AppendLine("{");
            bool first = true;
            if (meta != null)
            {
                foreach (var kv in meta)
                {
                    if (!first) sb.AppendLine(",");
                    first = false;
                    sb.Append("  ").Append(Quote("_" + kv.Key)).Append(": ").Append(Quote(kv.Value));
                }
            }
            foreach (var kv in pairs)
            {
                if (string.IsNullOrEmpty(kv.Key) || kv.Key[0] == '_') continue;
                if (!first) sb.AppendLine(",");
                first = false;
                sb.Append("  ").Append(Quote(kv.Key)).Append(": ").Append(Quote(kv.Value ?? ""));
            }
            sb.AppendLine();
            sb.Append('}');
            return sb.ToString();
        }

        private static string Quote(string s)
        {
            if (s == null) s = "";
            var sb = new StringBuilder(s.Length + 8);
            sb.Append('"');
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 32) sb.AppendFormat("\\u{0:x4}", (int)c);
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }

        private static void SkipWs(string json, ref int i)
        {
            while (i < json.Length && char.IsWhiteSpace(json[i])) i++;
        }

        /// <summary>
        /// Starts at an opening quote and leaves the index just past the closing one. It returns
        /// false when no quote is present or the string never closes.
        /// </summary>
        private static bool TryReadString(string json, ref int i, out string value)
        {
            value = null;
            SkipWs(json, ref i);
            if (i >= json.Length || json[i] != '"') return false;
            i++;
            var sb = new StringBuilder();
            while (i < json.Length)
            {
                char c = json[i++];
                if (c == '"') { value = sb.ToString(); return true; }
                if (c == '\\' && i < json.Length)
                {
                    char e = json[i++];
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            if (i + 4 <= json.Length && int.TryParse(json.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code))
                            {
                                sb.Append((char)code);
                                i += 4;
                            }
                            break;
                        default: sb.Append(e); break;
                    }
                    continue;
                }
                sb.Append(c);
            }
            return false;
        }

        /// <summary>
        /// A nested object is skipped by counting brace depth while stepping over strings, so
        /// braces inside strings do not count. Any other bare value is skipped up to the next ',',
        /// '}' or ']'.
        /// </summary>
        private static void SkipValue(string json, ref int i)
        {
            SkipWs(json, ref i);
            if (i >= json.Length) return;
            if (json[i] == '{')
            {
                i++;
                int depth = 1;
                while (i < json.Length && depth > 0)
                {
                    char c = json[i++];
                    if (c == '"')
                    {
                        while (i < json.Length)
                        {
                            char d = json[i++];
                            if (d == '\\' && i < json.Length) { i++; continue; }
                            if (d == '"') break;
                        }
                        continue;
                    }
                    if (c == '{') depth++;
                    else if (c == '}') depth--;
                }
                return;
            }
            if (json[i] == '"') { TryReadString(json, ref i, out _); return; }
            while (i < json.Length && json[i] != ',' && json[i] != '}' && json[i] != ']') i++;
        }
    }
}
