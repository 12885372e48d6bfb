// Replacement for Ceras's CerasSerializer: round-trips an object graph through the configured and built-in formatters.
using System;
using Ceras.Exceptions;
using Ceras.Formatters;
using Ceras.Resolvers;

namespace Ceras
{
    /// <summary>
    /// Writes an object graph to bytes and reads it back. Nulls, shared references and cycles are
    /// kept, and a member declared as a base or abstract class records its concrete type. Types
    /// come from the config's custom formatters (GeneratedFormatters.UseFormatters) or the
    /// built-in ones. Not thread-safe: give each thread its own instance.
    /// </summary>
    public class CerasSerializer
    {
        readonly FormatterResolver _resolver;

        public CerasSerializer(SerializerConfig config = null)
        {
            _resolver = new FormatterResolver(config ?? new SerializerConfig());
        }

        /// <summary>
        /// The bytes of obj, exactly as long as the data.
        /// </summary>
        public byte[] Serialize<T>(T obj)
        {
            byte[] buffer = null;
            int length = Serialize(obj, ref buffer, 0);
            Array.Resize(ref buffer, length);
            return buffer;
        }

        /// <summary>
        /// Writes obj into buffer at offset, replacing the buffer with a larger one when needed
        /// (null is fine); returns the number of bytes written.
        /// </summary>
        public int Serialize<T>(T obj, ref byte[] buffer, int offset = 0)
        {
            IFormatter<T> formatter = _resolver.GetFormatter<T>();
            ReferenceSession session = _resolver.Session;
            session.Begin();
            try
            {
                int start = offset;
                formatter.Serialize(ref buffer, ref offset, obj);
                return offset - start;
            }
            finally
            {
                session.End();
            }
        }

        /// <summary>
        /// Reads a whole buffer written by Serialize&lt;T&gt;; data left over is an error.
        /// </summary>
        public T Deserialize<T>(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            T value = default;
            int offset = 0;
            Deserialize(ref value, buffer, ref offset);
            if (offset != buffer.Length)
                throw new CerasException("Data continues after the object (" + (buffer.Length - offset) + " bytes left)");
            return value;
        }

        /// <summary>
        /// Reads one object at offset and moves offset past it. Malformed or truncated data throws
        /// CerasException.
        /// </summary>
        public void Deserialize<T>(ref T value, byte[] buffer, ref int offset)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            IFormatter<T> formatter = _resolver.GetFormatter<T>();
            ReferenceSession session = _resolver.Session;
            session.Begin();
            try
            {
                formatter.Deserialize(buffer, ref offset, ref value);
            }
            catch (Exception e) when (e is InvalidCastException || e is ArgumentException || e is OverflowException || e is IndexOutOfRangeException)
            {
                throw new CerasException("Invalid data for " + typeof(T).FullName + ": " + e.Message, e);
            }
            finally
            {
                session.End();
            }
        }
    }
}
