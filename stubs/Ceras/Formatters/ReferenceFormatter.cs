// Part of the Ceras replacement: the wrapper of every class-typed member (null, shared references, cycles, concrete type).
using System;
using Ceras.Exceptions;
using Ceras.Memory;
using Ceras.Resolvers;

namespace Ceras.Formatters
{
    /// <summary>
    /// Writes a marker first: 0 for null, 2 + ID for an object written before, 1 for a new
    /// object. A new object is followed by its type (0 when it is exactly T, otherwise as written
    /// by ReferenceSession.WriteType) and its content. On reading, the instance is created and
    /// registered before its content is read, so cycles come back as cycles.
    /// </summary>
    internal sealed class ReferenceFormatter<T> : IFormatter<T> where T : class
    {
        readonly FormatterResolver _resolver;
        Type _lastType;
        ObjectHandler _lastHandler;

        public ReferenceFormatter(FormatterResolver resolver)
        {
            _resolver = resolver;
        }

        ObjectHandler GetHandler(Type type)
        {
            if (type != _lastType)
            {
                _lastHandler = _resolver.GetHandler(type);
                _lastType = type;
            }
            return _lastHandler;
        }

        public void Serialize(ref byte[] buffer, ref int offset, T value)
        {
            if (value == null)
            {
                BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, 0);
                return;
            }
            ReferenceSession session = _resolver.Session;
            if (session.TryGetOrAddWritten(value, out int id))
            {
                BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, (ulong)id + 2);
                return;
            }
            BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, 1);
            Type type = value.GetType();
            if (type == typeof(T))
                BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, 0);
            else
                session.WriteType(ref buffer, ref offset, type);
            session.EnterObject();
            GetHandler(type).Write(ref buffer, ref offset, value);
            session.LeaveObject();
        }

        public void Deserialize(byte[] buffer, ref int offset, ref T value)
        {
            ulong marker = BinaryEncoding.ReadVarUInt64(buffer, ref offset);
            if (marker == 0)
            {
                value = null;
                return;
            }
            ReferenceSession session = _resolver.Session;
            if (marker >= 2)
            {
                object existing = session.GetRead(marker - 2);
                value = existing as T;
                if (value == null)
                    throw new CerasException("Stored reference to a " + existing.GetType().FullName + " where a " + typeof(T).FullName + " is expected");
                return;
            }
            ulong typeMarker = BinaryEncoding.ReadVarUInt64(buffer, ref offset);
            Type type = typeMarker == 0 ? typeof(T) : session.ReadType(buffer, ref offset, typeMarker, typeof(T));
            ObjectHandler handler = GetHandler(type);
            object instance = handler.Create(buffer, offset);
            session.AddRead(instance);
            session.EnterObject();
            handler.Fill(buffer, ref offset, instance);
            session.LeaveObject();
            value = (T)instance;
        }
    }
}
