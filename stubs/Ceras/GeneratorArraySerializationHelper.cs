// Stand-in for Ceras's array helper, named only by an alias in the generated formatters.
namespace Ceras.Helpers
{
    /// <summary>
    /// The generated formatters alias this type but call nothing on it.
    /// </summary>
    public static class GeneratorArraySerializationHelper
    {
    }
}
