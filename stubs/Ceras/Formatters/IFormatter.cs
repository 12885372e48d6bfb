// Replacement for Ceras's formatter interfaces, shaped by the calls of the generated save formatters.
namespace Ceras.Formatters
{
    /// <summary>
    /// Marker for every formatter. It has no members: the generated formatters list it without
    /// implementing anything for it.
    /// </summary>
    public interface IFormatter
    {
    }

    /// <summary>
    /// Writes a T into a growing buffer and reads it back. Deserialize fills the given value; for a
    /// class the caller hands in an existing instance (the reference formatter creates it first).
    /// </summary>
    public interface IFormatter<T> : IFormatter
    {
        void Serialize(ref byte[] buffer, ref int offset, T value);
        void Deserialize(byte[] buffer, ref int offset, ref T value);
    }

    /// <summary>
    /// Skips one stored value without keeping it (the versioning path of the generated formatters).
    /// </summary>
    public interface ISkipFormatter
    {
        void Skip(byte[] buffer, ref int offset);
    }

    /// <summary>
    /// Implemented by every generated formatter; SetMapping switches it to its versioned read path.
    /// </summary>
    public interface IGeneratedFormatter : ISkipFormatter
    {
        void SetMapping(System.Collections.Generic.List<Ceras.CPG.CpgVersioningMapEntry> mapping);
    }
}
