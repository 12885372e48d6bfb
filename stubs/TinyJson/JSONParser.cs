// Replacement for TinyJson's JSONParser: reads JSON text into a typed object (fields, properties, enums, lists, arrays, dictionaries, nullables, DateTime).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace TinyJson
{
    public static class JSONParser
    {
        /// <summary>
        /// Text that is not JSON gives default(T); text that ends in the middle of a value throws
        /// IndexOutOfRangeException. Members missing from the text keep their defaults, unknown
        /// names are skipped, and a value of the wrong kind gives its member the type's default.
        /// With T = object the result is a Dictionary&lt;string, object&gt;, List&lt;object&gt;,
        /// string, int, long, double, bool or null.
        /// </summary>
        public static T FromJson<T>(this string json)
        {
            if (json == null)
            {
                return default(T);
            }

            object tree;
            try
            {
                JSONTextReader reader = new JSONTextReader(json);
                tree = reader.ReadDocument();
            }
            catch (FormatException)
            {
                return default(T);
            }

            object result = ConvertNode(tree, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        // A number as written in the text, converted when its target type is known.
        private sealed class JSONNumber
        {
            public readonly string Text;

            public JSONNumber(string text)
            {
                Text = text;
            }

            public bool IsIntegral => Text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0;
        }

        private sealed class JSONTextReader
        {
            private const int cMaxDepth = 256;
            private readonly string json;
            private int pos;

            public JSONTextReader(string json)
            {
                this.json = json;
            }

            public object ReadDocument()
            {
                if (pos < json.Length && json[pos] == '\uFEFF')
                {
                    pos++;
                }

                SkipWhitespace();
                if (pos >= json.Length)
                {
                    throw new FormatException("JSON: no value");
                }

                object value = ReadValue(0);
                SkipWhitespace();
                if (pos < json.Length)
                {
                    throw new FormatException("JSON: unexpected text after the value");
                }

                return value;
            }

            // Reading past the end throws IndexOutOfRangeException (the text was cut short).
            private char Peek()
            {
                if (pos >= json.Length)
                {
                    throw new IndexOutOfRangeException("JSON: unexpected end of text");
                }

                return json[pos];
            }

            private char Next()
            {
                char c = Peek();
                pos++;
                return c;
            }

            private void SkipWhitespace()
            {
                while (pos < json.Length && (json[pos] == ' ' || json[pos] == '\t' || json[pos] == '\n' || json[pos] == '\r'))
                {
                    pos++;
                }
            }

            private void Expect(char expected)
            {
                if (Next() != expected)
                {
                    throw new FormatException("JSON: expected '" + expected + "'");
                }
            }

            private object ReadValue(int depth)
            {
                if (depth > cMaxDepth)
                {
                    throw new FormatException("JSON: nesting too deep");
                }

                char c = Peek();
                switch (c)
                {
                    case '{':
                        return ReadObject(depth);
                    case '[':
                        return ReadArray(depth);
                    case '"':
                        return ReadString();
                    case 't':
                        ReadWord("true");
                        return true;
                    case 'f':
                        ReadWord("false");
                        return false;
                    case 'n':
                        ReadWord("null");
                        return null;
                    default:
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return ReadNumber();
                        }

                        throw new FormatException("JSON: unexpected character '" + c + "'");
                }
            }

            private void ReadWord(string word)
            {
                foreach (char expected in word)
                {
                    if (Next() != expected)
                    {
                        throw new FormatException("JSON: expected " + word);
                    }
                }
            }

            private Dictionary<string, object> ReadObject(int depth)
            {
                Dictionary<string, object> map = new Dictionary<string, object>(StringComparer.Ordinal);
                Expect('{');
                SkipWhitespace();
                if (Peek() == '}')
                {
                    pos++;
                    return map;
                }

                while (true)
                {
                    SkipWhitespace();
                    if (Peek() != '"')
                    {
                        throw new FormatException("JSON: expected a member name");
                    }

                    string name = ReadString();
                    SkipWhitespace();
                    Expect(':');
                    SkipWhitespace();
                    map[name] = ReadValue(depth + 1);
                    SkipWhitespace();
                    char c = Next();
                    if (c == '}')
                    {
                        return map;
                    }

                    if (c != ',')
                    {
                        throw new FormatException("JSON: expected ',' or '}'");
                    }
                }
            }

            private List<object> ReadArray(int depth)
            {
                List<object> list = new List<object>();
                Expect('[');
                SkipWhitespace();
                if (Peek() == ']')
                {
                    pos++;
                    return list;
                }

                while (true)
                {
                    SkipWhitespace();
                    list.Add(ReadValue(depth + 1));
                    SkipWhitespace();
                    char c = Next();
                    if (c == ']')
                    {
                        return list;
                    }

                    if (c != ',')
                    {
                        throw new FormatException("JSON: expected ',' or ']'");
                    }
                }
            }

            private string ReadString()
            {
                Expect('"');
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    char c = Next();
                    if (c == '"')
                    {
                        return sb.ToString();
                    }

                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }

                    char escape = Next();
                    switch (escape)
                    {
                        case '"':
                        case '\\':
                        case '/':
                            sb.Append(escape);
                            break;
                        case 'b':
                            sb.Append('\b');
                            break;
                        case 'f':
                            sb.Append('\f');
                            break;
                        case 'n':
                            sb.Append('\n');
                            break;
                        case 'r':
                            sb.Append('\r');
                            break;
                        case 't':
                            sb.Append('\t');
                            break;
                        case 'u':
                            int code = 0;
                            for (int i = 0; i < 4; i++)
                            {
                                int digit = HexValue(Next());
                                if (digit < 0)
                                {
                                    throw new FormatException("JSON: bad \\u escape");
                                }

                                code = (code << 4) | digit;
                            }

                            sb.Append((char)code);
                            break;
                        default:
                            throw new FormatException("JSON: bad escape");
                    }
                }
            }

            private static int HexValue(char c)
            {
                if (c >= '0' && c <= '9')
                {
                    return c - '0';
                }

                if (c >= 'a' && c <= 'f')
                {
                    return c - 'a' + 10;
                }

                if (c >= 'A' && c <= 'F')
                {
                    return c - 'A' + 10;
                }

                return -1;
            }

            private JSONNumber ReadNumber()
            {
                int start = pos;
                if (Peek() == '-')
                {
                    pos++;
                }

                int digits = ReadDigits();
                if (digits == 0)
                {
                    throw new FormatException("JSON: bad number");
                }

                if (pos < json.Length && json[pos] == '.')
                {
                    pos++;
                    if (ReadDigits() == 0)
                    {
                        throw new FormatException("JSON: bad number");
                    }
                }

                if (pos < json.Length && (json[pos] == 'e' || json[pos] == 'E'))
                {
                    pos++;
                    if (pos < json.Length && (json[pos] == '+' || json[pos] == '-'))
                    {
                        pos++;
                    }

                    if (ReadDigits() == 0)
                    {
                        throw new FormatException("JSON: bad number");
                    }
                }

                return new JSONNumber(json.Substring(start, pos - start));
            }

            private int ReadDigits()
            {
                int count = 0;
                while (pos < json.Length && json[pos] >= '0' && json[pos] <= '9')
                {
                    pos++;
                    count++;
                }

                return count;
            }
        }

        //
        // Conversion of the parsed tree to the requested type.
        //
        private static object ConvertNode(object node, Type type)
        {
            if (type == typeof(object))
            {
                return ToPlainObject(node);
            }

            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return node == null ? null : ConvertNode(node, underlying);
            }

            if (node == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            object converted = ConvertScalar(node, type, out bool handled);
            if (handled)
            {
                return converted ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            }

            if (type.IsArray)
            {
                if (!(node is List<object> items) || type.GetArrayRank() != 1)
                {
                    return null;
                }

                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(ConvertNode(items[i], elementType), i);
                }

                return array;
            }

            Type[] dictionaryArgs = GetDictionaryArguments(type);
            if (dictionaryArgs != null)
            {
                return node is Dictionary<string, object> map ? ConvertDictionary(map, type, dictionaryArgs) : null;
            }

            Type collectionElement = GetCollectionElement(type);
            if (collectionElement != null)
            {
                return node is List<object> items ? ConvertCollection(items, type, collectionElement) : null;
            }

            if (node is Dictionary<string, object> members && !type.IsAbstract && !type.IsInterface)
            {
                return ConvertObject(members, type);
            }

            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        private static object ToPlainObject(object node)
        {
            if (node is JSONNumber number)
            {
                if (number.IsIntegral)
                {
                    if (int.TryParse(number.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                    {
                        return i;
                    }

                    if (long.TryParse(number.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                    {
                        return l;
                    }
                }

                return double.Parse(number.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            if (node is Dictionary<string, object> map)
            {
                Dictionary<string, object> result = new Dictionary<string, object>(map.Count, StringComparer.Ordinal);
                foreach (KeyValuePair<string, object> pair in map)
                {
                    result[pair.Key] = ToPlainObject(pair.Value);
                }

                return result;
            }

            if (node is List<object> list)
            {
                List<object> result = new List<object>(list.Count);
                foreach (object item in list)
                {
                    result.Add(ToPlainObject(item));
                }

                return result;
            }

            return node;
        }

        // Strings, numbers, booleans, enums and the text-written types. handled=false for anything else.
        private static object ConvertScalar(object node, Type type, out bool handled)
        {
            handled = true;
            string text = node as string ?? (node as JSONNumber)?.Text ?? (node is bool flag ? (flag ? "true" : "false") : null);

            if (type == typeof(string))
            {
                return text;
            }

            if (type.IsEnum)
            {
                if (text == null)
                {
                    return null;
                }

                if (node is JSONNumber && long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long enumNumber))
                {
                    return Enum.ToObject(type, enumNumber);
                }

                return Enum.TryParse(type, text, true, out object enumValue) ? enumValue : null;
            }

            if (type == typeof(bool))
            {
                if (node is bool b)
                {
                    return b;
                }

                if (node is JSONNumber && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double nonZero))
                {
                    return nonZero != 0;
                }

                return text != null && bool.TryParse(text, out bool parsed) ? parsed : (object)null;
            }

            if (type == typeof(char))
            {
                return string.IsNullOrEmpty(text) ? (object)null : text[0];
            }

            if (type == typeof(DateTime))
            {
                return text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime dateTime) ? dateTime : (object)null;
            }

            if (type == typeof(DateTimeOffset))
            {
                return text != null && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset offset) ? offset : (object)null;
            }

            if (type == typeof(Guid))
            {
                return text != null && Guid.TryParse(text, out Guid guid) ? guid : (object)null;
            }

            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (text == null || node is bool)
                {
                    return null;
                }

                try
                {
                    if (type == typeof(double))
                    {
                        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : (object)null;
                    }

                    if (type == typeof(float))
                    {
                        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : (object)null;
                    }

                    if (!decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal exact))
                    {
                        return null;
                    }

                    if (type == typeof(decimal))
                    {
                        return exact;
                    }

                    return exact == decimal.Truncate(exact) ? Convert.ChangeType(exact, type, CultureInfo.InvariantCulture) : null;
                }
                catch (OverflowException)
                {
                    return null;
                }
                catch (FormatException)
                {
                    return null;
                }
                catch (InvalidCastException)
                {
                    return null;
                }
            }

            handled = false;
            return null;
        }

        // Dictionary<K,V>, IDictionary<K,V>, IReadOnlyDictionary<K,V>, or a class with a parameterless constructor implementing IDictionary<K,V>.
        private static Type[] GetDictionaryArguments(Type type)
        {
            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                if (definition == typeof(Dictionary<,>) || definition == typeof(IDictionary<,>) || definition == typeof(IReadOnlyDictionary<,>))
                {
                    return type.GetGenericArguments();
                }
            }

            if (!type.IsInterface && !type.IsAbstract)
            {
                foreach (Type face in type.GetInterfaces())
                {
                    if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                    {
                        return face.GetGenericArguments();
                    }
                }
            }

            return null;
        }

        private static object ConvertDictionary(Dictionary<string, object> map, Type type, Type[] args)
        {
            Type concrete = type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(args) : type;
            object instance = Activator.CreateInstance(concrete, true);
            IDictionary plain = instance as IDictionary;
            MethodInfo add = plain == null ? typeof(IDictionary<,>).MakeGenericType(args).GetMethod("Add") : null;
            foreach (KeyValuePair<string, object> pair in map)
            {
                object key = ConvertKey(pair.Key, args[0]);
                if (key == null)
                {
                    continue;
                }

                object value = ConvertNode(pair.Value, args[1]);
                if (plain != null)
                {
                    plain[key] = value;
                }
                else
                {
                    add.Invoke(instance, new[] { key, value });
                }
            }

            return instance;
        }

        /// <summary>
        /// Converts keys to numbers, enums, Guid and the other scalar key types, and drops a key
        /// that fails to convert. TinyJson itself refuses any Dictionary whose key type is not
        /// string and returns null for it.
        /// </summary>
        private static object ConvertKey(string key, Type keyType)
        {
            if (keyType == typeof(string) || keyType == typeof(object))
            {
                return key;
            }

            return ConvertScalar(IsNumberText(key) ? new JSONNumber(key) : (object)key, keyType, out bool _);
        }

        private static bool IsNumberText(string text)
        {
            return text.Length > 0 && (char.IsDigit(text[0]) || (text[0] == '-' && text.Length > 1));
        }

        // List<T>, its interfaces (IList, ICollection, IEnumerable, IReadOnlyList, IReadOnlyCollection), or a class with a parameterless constructor implementing ICollection<T>.
        private static Type GetCollectionElement(Type type)
        {
            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                if (definition == typeof(List<>) || definition == typeof(IList<>) || definition == typeof(ICollection<>) || definition == typeof(IEnumerable<>)
                    || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>))
                {
                    return type.GetGenericArguments()[0];
                }
            }

            if (!type.IsInterface && !type.IsAbstract && type != typeof(string))
            {
                foreach (Type face in type.GetInterfaces())
                {
                    if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(ICollection<>))
                    {
                        return face.GetGenericArguments()[0];
                    }
                }
            }

            return null;
        }

        private static object ConvertCollection(List<object> items, Type type, Type elementType)
        {
            Type concrete = type.IsInterface ? typeof(List<>).MakeGenericType(elementType) : type;
            object instance = Activator.CreateInstance(concrete, true);
            IList plain = instance as IList;
            MethodInfo add = plain == null ? typeof(ICollection<>).MakeGenericType(elementType).GetMethod("Add") : null;
            foreach (object item in items)
            {
                object value = ConvertNode(item, elementType);
                if (plain != null)
                {
                    plain.Add(value);
                }
                else
                {
                    add.Invoke(instance, new[] { value });
                }
            }

            return instance;
        }

        private static object ConvertObject(Dictionary<string, object> members, Type type)
        {
            object instance;
            // Runs the type's parameterless constructor, public or not, when one exists, so field
            // initializers and constructor code take effect before members are set. TinyJson
            // itself creates every object with FormatterServices.GetUninitializedObject, so no
            // constructor runs there.
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                instance = ctor.Invoke(null);
            }
            else if (type.IsValueType)
            {
                instance = Activator.CreateInstance(type);
            }
            else
            {
                instance = RuntimeHelpers.GetUninitializedObject(type);
            }

            Dictionary<string, JSONMember> targets = JSONMembers.ForReading(type);
            foreach (KeyValuePair<string, object> pair in members)
            {
                if (targets.TryGetValue(pair.Key, out JSONMember member))
                {
                    member.SetValue(instance, ConvertNode(pair.Value, member.Type));
                }
            }

            return instance;
        }
    }
}
