/*
 * Cloud-save contract: Upload sends a file from a relative local path to a remote path, Download
 * fetches one back with an optional etag, ListEntries enumerates the entries, and Delete takes
 * entries or remote paths.
 */
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Models;
using PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave.Result;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts.Service.DataStorage.CloudSave
{
    public interface ICloudSaveService
    {
        Task<Contracts.Result> Delete(Entry entry);
        Task<Contracts.Result> Delete(IEnumerable<Entry> entries);
        /// <summary>
        /// A call with exactly one string binds to Delete(string) below, because C# prefers the
        /// non-params overload.
        /// </summary>
        Task<Contracts.Result> Delete(params string[] remotePaths);
        Task<Contracts.Result> Delete(string remotePath);
        Task<DownloadResult> Download(string remotePath, string relativePath, string etag = null);
        Task<ListEntriesResult> ListEntries();
        Task<UploadResult> Upload(string relativePath, string remotePath, bool @public = false);
    }
}
