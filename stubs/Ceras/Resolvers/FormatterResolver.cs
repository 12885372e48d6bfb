// Part of the Ceras replacement: picks the formatter of each type (custom from the config, else built-in).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ceras.Exceptions;
using Ceras.Formatters;
using Ceras.Formatters.AotGenerator;

namespace Ceras.Resolvers
{
    /// <summary>
    /// One per CerasSerializer. GetFormatter gives what a member of a type is written with: the
    /// content formatter for strings and value types, a ReferenceFormatter for any other class.
    /// Content formatters are the config's custom ones first, then the built-in ones (primitives,
    /// enums, arrays, System.Random, key/value pairs, any ICollection&lt;T&gt; with a
    /// parameterless constructor). Each is cached before its fields are filled, so types that refer
    /// to themselves resolve.
    /// </summary>
    internal sealed class FormatterResolver
    {
        /// <summary>
        /// A generated formatter instance belongs to the first resolver that fills it; another
        /// serializer built from the same config gets fresh instances of those formatter classes.
        /// </summary>
        static readonly ConditionalWeakTable<IFormatter, FormatterResolver> s_owners = new ConditionalWeakTable<IFormatter, FormatterResolver>();

        readonly SerializerConfig _config;
        readonly Dictionary<Type, IFormatter> _memberFormatters = new Dictionary<Type, IFormatter>();
        readonly Dictionary<Type, IFormatter> _contentFormatters = new Dictionary<Type, IFormatter>();
        readonly Dictionary<Type, ObjectHandler> _handlers = new Dictionary<Type, ObjectHandler>();

        public readonly ReferenceSession Session = new ReferenceSession();

        public FormatterResolver(SerializerConfig config)
        {
            _config = config;
        }

        public IFormatter<T> GetFormatter<T>()
        {
            return (IFormatter<T>)GetFormatter(typeof(T));
        }

        public IFormatter GetFormatter(Type type)
        {
            if (_memberFormatters.TryGetValue(type, out IFormatter formatter))
                return formatter;
            if (type == typeof(string) || type.IsValueType)
            {
                formatter = GetContentFormatter(type);
            }
            else
            {
                if (type.IsByRef || type.IsPointer || type.ContainsGenericParameters)
                    throw new CerasException("Cannot serialize members of type " + type.FullName);
                formatter = (IFormatter)Activator.CreateInstance(typeof(ReferenceFormatter<>).MakeGenericType(type), this);
            }
            _memberFormatters[type] = formatter;
            return formatter;
        }

        /// <summary>
        /// The handler that creates, writes and fills instances of a concrete class type.
        /// </summary>
        public ObjectHandler GetHandler(Type type)
        {
            if (_handlers.TryGetValue(type, out ObjectHandler handler))
                return handler;
            IFormatter content = GetContentFormatter(type);
            handler = (ObjectHandler)Activator.CreateInstance(typeof(ObjectHandler<>).MakeGenericType(type), content);
            _handlers[type] = handler;
            return handler;
        }

        IFormatter GetContentFormatter(Type type)
        {
            if (_contentFormatters.TryGetValue(type, out IFormatter formatter))
                return formatter;
            formatter = ClaimCustomFormatter(type) ?? CreateBuiltInFormatter(type);
            if (formatter == null)
                throw new CerasException("No formatter for type " + type.FullName + " (register one in the SerializerConfig)");
            _contentFormatters[type] = formatter;
            FormatterInjector.Inject(formatter, this);
            return formatter;
        }

        IFormatter ClaimCustomFormatter(Type type)
        {
            IFormatter custom = _config.GetCustomFormatter(type);
            if (custom == null)
                return null;
            lock (s_owners)
            {
                if (!s_owners.TryGetValue(custom, out FormatterResolver owner))
                {
                    s_owners.Add(custom, this);
                    return custom;
                }
                if (owner == this)
                    return custom;
            }
            if (custom.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                throw new CerasException("The custom formatter " + custom.GetType().FullName + " is already used by another CerasSerializer");
            return (IFormatter)Activator.CreateInstance(custom.GetType(), true);
        }

        static IFormatter CreateBuiltInFormatter(Type type)
        {
            IFormatter primitive = PrimitiveFormatters.Get(type);
            if (primitive != null)
                return primitive;
            if (type.IsEnum)
                return (IFormatter)Activator.CreateInstance(typeof(EnumFormatter<>).MakeGenericType(type));
            if (type.IsSZArray)
                return (IFormatter)Activator.CreateInstance(typeof(ArrayFormatter<>).MakeGenericType(type.GetElementType()));
            if (type == typeof(Random))
                return new RandomFormatter();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
                return (IFormatter)Activator.CreateInstance(typeof(KeyValuePairFormatter<,>).MakeGenericType(type.GetGenericArguments()));
            if (!type.IsValueType && !type.IsAbstract && !type.IsInterface)
            {
                Type itemType = FindCollectionItemType(type);
                if (itemType != null && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    return (IFormatter)Activator.CreateInstance(typeof(CollectionFormatter<,>).MakeGenericType(type, itemType));
            }
            return null;
        }

        static Type FindCollectionItemType(Type type)
        {
            foreach (Type iface in type.GetInterfaces())
            {
                if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(ICollection<>))
                    return iface.GetGenericArguments()[0];
            }
            return null;
        }
    }
}
