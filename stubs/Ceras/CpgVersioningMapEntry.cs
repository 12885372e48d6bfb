// Replacement for Ceras's versioning map entry, read by the generated formatters' versioned path.
namespace Ceras.CPG
{
    /// <summary>
    /// One stored member of a versioned type: the index of the runtime member it maps to (-1 when
    /// the member no longer exists) and the formatter that skips its data in that case.
    /// </summary>
    public class CpgVersioningMapEntry
    {
        public int RuntimeIndex;
        public Ceras.Formatters.ISkipFormatter SkipFormatter;
    }
}
