/*
 * Declares the backend calls behind mod support: subscribing and enabling mods within playsets,
 * details, versions and search, reports and ratings, dependencies, load order, playset management,
 * publishing and versioning, and file upload and deletion. Every method returns a Task and ends
 * with an optional FlowData that defaults to null. Several calls return the plain Contracts
 * Result, and the rest return specific result types, most of them named through the aliases above.
 * PublishModVersionResult is an alias of the same PublishUpdateResult type, so PublishUpdate,
 * PublishNewModVersion and PatchModVersion share a single result shape.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;

using PRILALIO.SDK.Contracts.Attributes;
using static PRILALIO.SDK.Network.Enums.ContentType;
using static PRILALIO.SDK.Network.Models.TransferStatus;

using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Internal.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Internal.Service.Mods.Request;
using static PRILALIO.SDK.Internal.Service.Mods.Enums.FileType;
using PublishResult = PRILALIO.SDK.Contracts.Service.Mods.Result.PublishResult;
using PublishUpdateResult = PRILALIO.SDK.Contracts.Service.Mods.Result.PublishUpdateResult;
using PublishModVersionResult = PRILALIO.SDK.Contracts.Service.Mods.Result.PublishUpdateResult;
using ListSubscribedModsInPlaysetResult = PRILALIO.SDK.Contracts.Service.Mods.Result.ListSubscribedModsInPlaysetResult;
using ListAllPlaysetsResult = PRILALIO.SDK.Contracts.Service.Mods.Result.ListAllPlaysetsResult;
using CreatePlaysetResult = PRILALIO.SDK.Contracts.Service.Mods.Result.CreatePlaysetResult;
using RenamePlaysetResult = PRILALIO.SDK.Contracts.Service.Mods.Result.RenamePlaysetResult;
using ListSubscribedResult = PRILALIO.SDK.Contracts.Service.Mods.Result.ListSubscribedResult;
using GetModVersionsResult = PRILALIO.SDK.Contracts.Service.Mods.Result.GetModVersionsResult;
using GetGameDataResult = PRILALIO.SDK.Contracts.Service.Mods.Result.GetGameDataResult;
using LoadOrderResult = PRILALIO.SDK.Contracts.Service.Mods.Result.LoadOrderResult;
using GetDetailsResult = PRILALIO.SDK.Contracts.Service.Mods.Result.GetDetailsResult;
using SearchData = PRILALIO.SDK.Contracts.Service.Mods.Models.SearchData;
using ModSearchResult = PRILALIO.SDK.Contracts.Service.Mods.Result.ModSearchResult;
using RateResult = PRILALIO.SDK.Contracts.Service.Mods.Result.RateResult;
using GetUserRatingResult = PRILALIO.SDK.Contracts.Service.Mods.Result.GetUserRatingResult;
using ModDependenciesResult = PRILALIO.SDK.Contracts.Service.Mods.Result.ModDependenciesResult;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    [Preserve]
    internal interface IModsBackendApiService 
    {
        /// <summary>
        /// Enabled state is scoped to a playset, so each toggle names both the mod and the playset
        /// it applies in.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> MarkAsDisabled(               int modId,                                         int playsetId,       FlowData      flowData = null);
        Task<PRILALIO.SDK.Contracts.Result> MarkAsEnabled(                   int modId,                                         int playsetId,       FlowData      flowData = null);
        /// <summary>
        /// The bulk variants take a List&lt;int&gt; of mod ids, all applied to one playsetId.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> EnableBulk(                  List<int>     modIds,                               int playsetId,       FlowData      flowData = null);
        Task<PRILALIO.SDK.Contracts.Result> DisableBulk(                 List<int>     modIds,                               int playsetId,       FlowData      flowData = null);
        /// <summary>
        /// Takes mods as pairs of an int id and a string, accepted as any IEnumerable, so a
        /// Dictionary&lt;int, string&gt; fits; the call returns its own MarkAsSubscribedResult.
        /// </summary>
        Task<MarkAsSubscribedResult> MarkAsSubscribed (      IEnumerable<KeyValuePair<int, string>> mods,    int playsetId, FlowData flowData = null);
        /// <summary>
        /// Unsubscribing works on one mod at a time and is also scoped to a playset.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> MarkAsUnsubscribed(           int modId,                                         int playsetId,       FlowData      flowData = null);
        /// <summary>
        /// Only modId is required; version and os default to null.
        /// </summary>
        Task<GetDetailsResult> GetDetails(                  int modId,       string version = null,     string os = null,    FlowData      flowData = null);
        Task<GetGameDataResult> GetGameData(                                                                                     FlowData      flowData = null);
        Task<GetModVersionsResult> GetVersions(              int modId,                                                           FlowData      flowData = null);
        /// <summary>
        /// All search criteria travel together in a single SearchData object.
        /// </summary>
        Task<ModSearchResult> Search(                        SearchData searchData,                                               FlowData      flowData = null);
        /// <summary>
        /// A report requires both a ReportReason and a free-text description, and neither has a
        /// default.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> Report(                              int modId,       ReportReason reason,       string description,     FlowData      flowData = null);
        /// <summary>
        /// The interface places no bound on rating, which is a plain int.
        /// </summary>
        Task<RateResult> Rate(                              int modId,       int rating,                                          FlowData      flowData = null);
        Task<GetUserRatingResult> GetUserRating(             int modId,                                                           FlowData      flowData = null);
        /// <summary>
        /// Takes a list of mod ids and returns the same ModDependenciesResult type as
        /// GetDependencyCandidates.
        /// </summary>
        Task<ModDependenciesResult> GetAllDependencies(       List<int>     mods,                                                  FlowData      flowData = null);
        /// <summary>
        /// searchQuery and amount are both optional; amount is a nullable int, so null means no
        /// count was supplied.
        /// </summary>
        Task<ModDependenciesResult> GetDependencyCandidates(  int modId,                               string searchQuery = null, int? amount = null, FlowData flowData = null);
        /// <summary>
        /// The order is given as a list of ModLoadOrder entries for one playset and comes back as a
        /// plain Result, whereas ResetLoadOrder returns a LoadOrderResult.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> SetLoadOrder(                List<ModLoadOrder> modActivationOrderList, int playsetId,       FlowData      flowData = null);
        Task<LoadOrderResult> ResetLoadOrder(                int playsetId,                                                       FlowData      flowData = null);
        /// <summary>
        /// A playset is created by name, and every other playset call then addresses it by its int
        /// id.
        /// </summary>
        Task<CreatePlaysetResult> CreatePlayset(              string playsetName,                                                  FlowData      flowData = null);
        Task<RenamePlaysetResult> RenamePlayset(              int playsetId,   string playsetName,                                 FlowData      flowData = null);
        Task<PRILALIO.SDK.Contracts.Result> DeletePlayset(                       int playsetId                                       ,                    FlowData      flowData = null);
        Task<ListAllPlaysetsResult> ListAllPlaysets(                                                                              FlowData      flowData = null);
        /// <summary>
        /// limit and page are nullable and default to null, for paging through the mods of one
        /// playset.
        /// </summary>
        Task<ListSubscribedModsInPlaysetResult> ListModsInPlayset(                  int playsetId, int? limit = null, int? page = null,  FlowData      flowData = null);
        /// <summary>
        /// Unlike ListModsInPlayset, this takes no playset id and no paging arguments.
        /// </summary>
        Task<ListSubscribedResult> GetAllSubscribed(                                                                              FlowData      flowData = null);
        /// <summary>
        /// v2 defaults to false, so callers opt in by passing true.
        /// </summary>
        Task<PublishResult> Publish(                     PublishRequest inputData,                                 bool v2 = false, FlowData      flowData = null);
        Task<PublishUpdateResult> PublishUpdate(         PublishUpdateRequest inputData,                                        FlowData      flowData = null);
        /// <summary>
        /// A new version needs only the request and modId, while PatchModVersion also names the
        /// existing version string to change.
        /// </summary>
        Task<PublishModVersionResult> PublishNewModVersion(     PublishNewModVersionRequest inputData, int modId,               FlowData      flowData = null);
        Task<PublishModVersionResult> PatchModVersion(          PatchModVersionRequest inputData, int modId, string version,    FlowData      flowData = null);
        Task<PRILALIO.SDK.Contracts.Result> Unpublish(                          int modId,                                                             FlowData      flowData = null);
        /// <summary>
        /// Uploads under a FileType and uuid. It takes the absolute path, an open Stream, an
        /// optional byte[] body and a TransferStatus object together.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> UploadFile(                         FileType filetype,              string uuid,            string absoluteFilePath, TransferStatus transferStatus,
                                                                                                                                      Stream fileStream, byte[] body = null, FlowData flowData = null);
        /// <summary>
        /// Deletion takes a filePath instead of an absolute path, together with the same FileType
        /// and uuid that upload uses.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> DeleteFile(                         FileType filetype,              string uuid,           string filePath, FlowData flowData = null);
        /// <summary>
        /// Asks for a presigned URL for one file name within a mod identified by a string GUID,
        /// unlike the int modId used elsewhere.
        /// </summary>
        Task<GetPresignedUrlResult> GetPresignedUrl(     string modGuid,                 string fileName,        FlowData      flowData = null);
        /// <summary>
        /// Takes a url, which is the value GetPresignedUrl is named to produce, along with the
        /// file's absolute path, a ContentType, a TransferStatus and an open Stream.
        /// </summary>
        Task<PRILALIO.SDK.Contracts.Result> UploadFileToPresignedUrl(           string url,                     string absolutePath,    ContentType contentType, 
                                                                                                                                      TransferStatus transferStatus, 
                                                                                                                                      Stream fileStream, 
                                                                                                                                      byte[] body = null, FlowData flowData = null);
    }
}
