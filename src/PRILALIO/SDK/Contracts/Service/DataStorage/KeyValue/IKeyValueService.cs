/*
 * Key-value storage contract with overloads for deleting, reading and writing one key, many keys,
 * or Entry objects, plus DeleteAll and GetAll for the whole store.
 */
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Models;
using PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue.Result;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.KeyValue
{
    public interface IKeyValueService
    {
        Task<Contracts.Result> Delete(Entry entry);
        Task<Contracts.Result> Delete(IEnumerable<Entry> entries);
        Task<Contracts.Result> Delete(IEnumerable<string> keys);
        /// <summary>
        /// A call with exactly one string binds to Delete(string) instead, because C# prefers the
        /// non-params overload.
        /// </summary>
        Task<Contracts.Result> Delete(params string[] keys);
        Task<Contracts.Result> Delete(string key);
        Task<Contracts.Result> DeleteAll();
        Task<GetAllResult> Get(IEnumerable<string> keys);
        /// <summary>
        /// Calling Get with a single string picks Get(string) and returns GetResult, not
        /// GetAllResult.
        /// </summary>
        Task<GetAllResult> Get(params string[] keys);
        Task<GetResult> Get(string key);
        Task<GetAllResult> GetAll();
        Task<Contracts.Result> Set(Dictionary<string, string> keyValuePairs);
        Task<Contracts.Result> Set(Entry entry);
        Task<Contracts.Result> Set(IEnumerable<Entry> entries);
        /// <remarks>In case only one key needs to be set</remarks>
        Task<Contracts.Result> Set(string key, string value);
    }
}
