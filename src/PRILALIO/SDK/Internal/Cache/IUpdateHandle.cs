/*
 * Takes an Action<TCache> mutation hook and returns an UpdateResult of a reference type T that the
 * caller chooses.
 */
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Internal.Cache.Models;
using System;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Internal.Cache
{
    internal interface IUpdateHandle<TCache>
    {
        Task<UpdateResult<T>> Update<T>(Action<TCache> stateMutationHook) where T : class;
    }
}
