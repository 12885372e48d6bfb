/*
 * Carries a cache update's file I/O status and resulting state.
 */
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Cache.Models
{
    internal class UpdateResult<T>
    {
        public FileIOStatus Status { get; set; }
        public T NewState { get; set; }
    }
}
