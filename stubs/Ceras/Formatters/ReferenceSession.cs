// Part of the Ceras replacement: the per-call tables of objects and types already written or read.
using System;
using System.Collections.Generic;
using System.Reflection;
using Ceras.Exceptions;
using Ceras.Memory;

namespace Ceras.Formatters
{
    /// <summary>
    /// Lives for one Serialize or Deserialize call: each object gets an ID at its first write or
    /// read, later occurrences refer to it, and each concrete type name is written once.
    /// </summary>
    internal sealed class ReferenceSession
    {
        readonly Dictionary<object, int> _writtenObjects = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        readonly List<object> _readObjects = new List<object>();
        readonly Dictionary<Type, int> _writtenTypes = new Dictionary<Type, int>();
        readonly List<Type> _readTypes = new List<Type>();

        /// <summary>
        /// New objects nested deeper than this stop the call with an error instead of overflowing
        /// the stack (a bad file could otherwise nest without end).
        /// </summary>
        const int cMaxDepth = 512;

        int _depth;

        public bool IsActive { get; private set; }

        public void EnterObject()
        {
            if (++_depth > cMaxDepth)
                throw new CerasException("Objects are nested more than " + cMaxDepth + " levels deep");
        }

        public void LeaveObject()
        {
            _depth--;
        }

        public void Begin()
        {
            if (IsActive)
                throw new CerasException("This CerasSerializer is already in use; give each thread its own instance");
            IsActive = true;
        }

        public void End()
        {
            _writtenObjects.Clear();
            _readObjects.Clear();
            _writtenTypes.Clear();
            _readTypes.Clear();
            _depth = 0;
            IsActive = false;
        }

        /// <summary>
        /// True with the ID when the object was written before; otherwise it gets the next ID.
        /// </summary>
        public bool TryGetOrAddWritten(object value, out int id)
        {
            if (_writtenObjects.TryGetValue(value, out id))
                return true;
            id = _writtenObjects.Count;
            _writtenObjects.Add(value, id);
            return false;
        }

        public void AddRead(object value)
        {
            _readObjects.Add(value);
        }

        public object GetRead(ulong id)
        {
            if (id >= (ulong)_readObjects.Count)
                throw new CerasException("Reference to object " + id + " which was not read before");
            return _readObjects[(int)id];
        }

        /// <summary>
        /// 1 and the assembly-qualified name the first time, 2 + its index after that.
        /// </summary>
        public void WriteType(ref byte[] buffer, ref int offset, Type type)
        {
            if (_writtenTypes.TryGetValue(type, out int index))
            {
                BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, (ulong)index + 2);
                return;
            }
            _writtenTypes.Add(type, _writtenTypes.Count);
            BinaryEncoding.WriteVarUInt64(ref buffer, ref offset, 1);
            BinaryEncoding.WriteString(ref buffer, ref offset, type.AssemblyQualifiedName);
        }

        /// <summary>
        /// Type names resolve only in assemblies already loaded, matched by simple name (so the
        /// assembly version does not matter); a stored name never loads a new assembly.
        /// </summary>
        static Assembly FindLoadedAssembly(AssemblyName name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(assembly.GetName().Name, name.Name, StringComparison.Ordinal))
                    return assembly;
            }
            return null;
        }

        /// <summary>
        /// Reads what WriteType wrote (the caller has read the marker); the type must be a
        /// concrete type assignable to the declared one.
        /// </summary>
        public Type ReadType(byte[] buffer, ref int offset, ulong marker, Type declaredType)
        {
            Type type;
            if (marker == 1)
            {
                string name = BinaryEncoding.ReadString(buffer, ref offset);
                if (string.IsNullOrEmpty(name))
                    throw new CerasException("Missing type name before offset " + offset);
                try
                {
                    type = Type.GetType(name, FindLoadedAssembly, null, false);
                }
                catch (Exception e)
                {
                    throw new CerasException("Invalid type name " + name, e);
                }
                if (type == null)
                    throw new CerasException("Unknown type " + name);
                _readTypes.Add(type);
            }
            else
            {
                ulong index = marker - 2;
                if (index >= (ulong)_readTypes.Count)
                    throw new CerasException("Reference to type " + index + " which was not read before");
                type = _readTypes[(int)index];
            }
            if (!declaredType.IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.IsValueType)
                throw new CerasException("Stored type " + type.FullName + " does not fit " + declaredType.FullName);
            return type;
        }
    }
}
