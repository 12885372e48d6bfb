// Replacement for TinyJson's JSONWriter: writes an object graph as JSON text (null members are left out).
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace TinyJson
{
    public static class JSONWriter
    {
        private const int cMaxDepth = 128;

        public static string ToJson(this object item)
        {
            StringBuilder sb = new StringBuilder();
            AppendValue(sb, item, 0);
            return sb.ToString();
        }

        private static void AppendValue(StringBuilder sb, object item, int depth)
        {
            // TinyJson itself has no depth limit, so a cyclic graph there recurses until the stack
            // overflows; here the value nested 129 levels below the root throws instead.
            if (depth > cMaxDepth)
            {
                throw new InvalidOperationException("JSONWriter: object graph too deep (cycle?)");
            }

            if (item == null)
            {
                sb.Append("null");
                return;
            }

            Type type = item.GetType();
            if (item is string text)
            {
                AppendString(sb, text);
            }
            else if (item is char c)
            {
                AppendString(sb, c.ToString());
            }
            else if (item is bool b)
            {
                sb.Append(b ? "true" : "false");
            }
            else if (type.IsEnum)
            {
                AppendString(sb, item.ToString());
            }
            else if (item is float f)
            {
                AppendFloating(sb, float.IsNaN(f) || float.IsInfinity(f), f.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (item is double d)
            {
                AppendFloating(sb, double.IsNaN(d) || double.IsInfinity(d), d.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (item is decimal || item is int || item is long || item is short || item is sbyte || item is byte || item is uint || item is ulong || item is ushort)
            {
                sb.Append(((IFormattable)item).ToString(null, CultureInfo.InvariantCulture));
            }
            else if (item is DateTime dateTime)
            {
                AppendString(sb, dateTime.ToString("o", CultureInfo.InvariantCulture));
            }
            else if (item is DateTimeOffset dateTimeOffset)
            {
                AppendString(sb, dateTimeOffset.ToString("o", CultureInfo.InvariantCulture));
            }
            else if (item is Guid guid)
            {
                AppendString(sb, guid.ToString());
            }
            else if (item is IDictionary dictionary)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }

                    first = false;
                    // Keys of any type are written here as strings through KeyToString, whereas
                    // TinyJson writes a dictionary whose key type is not string as an empty {}.
                    AppendString(sb, KeyToString(entry.Key));
                    sb.Append(':');
                    AppendValue(sb, entry.Value, depth + 1);
                }

                sb.Append('}');
            }
            else if (item is IEnumerable sequence)
            {
                sb.Append('[');
                bool first = true;
                foreach (object element in sequence)
                {
                    if (!first)
                    {
                        sb.Append(',');
                    }

                    first = false;
                    AppendValue(sb, element, depth + 1);
                }

                sb.Append(']');
            }
            else
            {
                sb.Append('{');
                bool first = true;
                foreach (JSONMember member in JSONMembers.ForWriting(type))
                {
                    object value = member.GetValue(item);
                    if (value == null)
                    {
                        continue;
                    }

                    if (!first)
                    {
                        sb.Append(',');
                    }

                    first = false;
                    AppendString(sb, member.Name);
                    sb.Append(':');
                    AppendValue(sb, value, depth + 1);
                }

                sb.Append('}');
            }
        }

        // JSON has no NaN or infinity; those are written as null.
        private static void AppendFloating(StringBuilder sb, bool notFinite, string text)
        {
            sb.Append(notFinite ? "null" : text);
        }

        private static string KeyToString(object key)
        {
            if (key is IFormattable formattable && !(key is Enum))
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }

            return key.ToString();
        }

        private static void AppendString(StringBuilder sb, string text)
        {
            sb.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        if (c < ' ' || c == '\u2028' || c == '\u2029')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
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
    }
}
