// Part of the Ceras replacement: creates, writes and fills one concrete class type behind the reference formatter.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Ceras.Exceptions;

namespace Ceras.Formatters
{
    /// <summary>
    /// Implemented by a content formatter that must see its data to create the instance (an array
    /// needs its length). It peeks at the data and must not move past it.
    /// </summary>
    internal interface IInstanceFactory
    {
        object CreateInstance(byte[] buffer, int offset);
    }

    /// <summary>
    /// The untyped face of ObjectHandler&lt;T&gt;, so the reference formatter can handle an object
    /// whose concrete type differs from the declared one.
    /// </summary>
    internal abstract class ObjectHandler
    {
        public abstract object Create(byte[] buffer, int offset);
        public abstract void Write(ref byte[] buffer, ref int offset, object value);
        public abstract void Fill(byte[] buffer, ref int offset, object instance);
    }

    /// <summary>
    /// Creates instances of T through its parameterless constructor (public or not), or without
    /// running a constructor when it has none, then lets T's content formatter fill them.
    /// </summary>
    internal sealed class ObjectHandler<T> : ObjectHandler where T : class
    {
        readonly IFormatter<T> _formatter;
        readonly IInstanceFactory _factory;
        readonly ConstructorInfo _constructor;

        public ObjectHandler(IFormatter<T> formatter)
        {
            if (typeof(T).IsAbstract || typeof(T).IsInterface)
                throw new CerasException("Cannot create an instance of the abstract type " + typeof(T).FullName);
            _formatter = formatter;
            _factory = formatter as IInstanceFactory;
            if (_factory == null)
                _constructor = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
        }

        public override object Create(byte[] buffer, int offset)
        {
            if (_factory != null)
                return _factory.CreateInstance(buffer, offset);
            if (_constructor != null)
            {
                try
                {
                    return _constructor.Invoke(null);
                }
                catch (TargetInvocationException e)
                {
                    throw new CerasException("The constructor of " + typeof(T).FullName + " failed: " + e.InnerException?.Message, e.InnerException ?? e);
                }
            }
            return RuntimeHelpers.GetUninitializedObject(typeof(T));
        }

        public override void Write(ref byte[] buffer, ref int offset, object value)
        {
            _formatter.Serialize(ref buffer, ref offset, (T)value);
        }

        public override void Fill(byte[] buffer, ref int offset, object instance)
        {
            T value = (T)instance;
            _formatter.Deserialize(buffer, ref offset, ref value);
            if (!ReferenceEquals(value, instance))
                throw new CerasException("The formatter of " + typeof(T).FullName + " replaced the instance it was given");
        }
    }
}
