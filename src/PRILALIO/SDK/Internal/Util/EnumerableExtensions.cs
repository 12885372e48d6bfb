/*
 * Returns one page of a sequence as a list, with pages numbered from 1 and any page of zero or
 * less treated as page 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRILALIO.SDK.Internal.Util
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> GetPage<T>(this IOrderedEnumerable<T> valuesToPaginate, int page, int size) {
            // Page 3 with size 10 skips 20 items and takes 10.
            int actualPage = page <= 0 ? 0 : page - 1;
            return valuesToPaginate.Skip(actualPage * size).Take(size).ToList();
        }
        
        public static IEnumerable<T> GetPage<T>(this IEnumerable<T> valuesToPaginate, int page, int size) {
            int actualPage = page <= 0 ? 0 : page - 1;
            return valuesToPaginate.Skip(actualPage * size).Take(size).ToList();
        }
    }
}
