/*
 * Talks to the mods backend for playsets, subscriptions, mod details and versions, search,
 * ratings, dependencies, publishing and file transfer. Nearly every public method follows the same
 * path: copy the caller's flow data, return a not-logged-in result if there is no session, and
 * call Send to reach the Mods host with the session header. The reply is then parsed into a DTO,
 * and the typed result is filled only when the parser reports success. Calls that need only a
 * plain success or error result go through SimpleCall. Uploads all end in Upload, which either
 * sends a byte array whole or streams the file through a chunk handler and always unregisters the
 * transfer afterwards. Version numbers arrive as integers and are turned into invariant-culture
 * strings for the public models.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Service.Mods.Response;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Contracts.Enums;
using TinyJson;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Network.Util;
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
    /// <summary>
    /// The mods backend over HTTP: every call goes to the Mods host (path prefix "mods") with the
    /// player's session, and the reply is read into the mods response DTOs. Versions are the
    /// backend's integer version numbers, carried as strings in the public models.
    /// </summary>
    [Preserve]
    internal class ModsBackendApiService : InternalService, IModsBackendApiService
    {
        /// <summary>
        /// The context is passed to the base as a Context, so an IContext of another type reaches
        /// the base as null.
        /// </summary>
        [Preserve]
        public ModsBackendApiService(IContext context) : base("Mods", context as Context)
        {
        }

        public Task<PRILALIO.SDK.Contracts.Result> MarkAsDisabled( int modId, int playsetId, FlowData flowData = null)
        {
            // Login checking, sending and parsing are handled by SimpleCall. Only the action text,
            // method and path are given here.
            return SimpleCall("disable a mod", RESTMethod.POST, $"playsets/{playsetId}/mods/{modId}/disable", null, flowData);
        }

        public Task<PRILALIO.SDK.Contracts.Result> MarkAsEnabled( int modId, int playsetId, FlowData flowData = null)
        {
            return SimpleCall("enable a mod", RESTMethod.POST, $"playsets/{playsetId}/mods/{modId}/enable", null, flowData);
        }

        public Task<PRILALIO.SDK.Contracts.Result> EnableBulk( List<int> modIds, int playsetId, FlowData flowData = null)
        {
            // The body reuses the subscribe request shape with only mod ids filled in. ToModList
            // builds it.
            return SimpleCall("enable mods", RESTMethod.POST, $"playsets/{playsetId}/enable", ToModList(modIds, playsetId), flowData);
        }

        public Task<PRILALIO.SDK.Contracts.Result> DisableBulk( List<int> modIds, int playsetId, FlowData flowData = null)
        {
            return SimpleCall("disable mods", RESTMethod.POST, $"playsets/{playsetId}/disable", ToModList(modIds, playsetId), flowData);
        }

        public async Task<MarkAsSubscribedResult> MarkAsSubscribed ( IEnumerable<KeyValuePair<int, string>> mods, int playsetId, FlowData flowData = null)
        {
            // A new FlowData is built from the caller's one, which may be null, so each call
            // carries its own flow data.
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<MarkAsSubscribedResult>("subscribe to mods");
            }

            // Each version string is parsed as an invariant-culture integer. "3" becomes 3, while
            // null or any non-number such as "latest" becomes null.
            var request = new MarkAsSubscribedRequest
            {
                activationSetId = playsetId,
                mods = (mods ?? new KeyValuePair<int, string>[0]).Select(m => new ModSubscribeRequest
                {
                    id = m.Key,
                    version = int.TryParse(m.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int version) ? version : (int?)null
                }).ToArray()
            };
            Network.Models.Response response = await Send(RESTMethod.POST, "subscriptions", request, fd).ConfigureAwait(false);
            PRILALIOResponseParser<SubscribeResponse> parser = CreateResponseParser<SubscribeResponse>(response, fd);
            MarkAsSubscribedResult result = parser.GetResultObject<MarkAsSubscribedResult>();
            if (!result.Success)
            {
                return result;
            }

            SubscribeResponse body = parser.GetResponse();
            // The playset id from the reply wins, and the requested id is used only when the reply
            // has none. Returned versions are turned back into invariant strings, so 3 becomes
            // "3".
            result.PlaysetId = body?.activationSetId ?? playsetId;
            result.ModsSubscribed = (body?.mods ?? new SubscribeModResponse[0])
                .Select(m => (IMod)new Mod { Id = m.id, Version = m.version.ToString(CultureInfo.InvariantCulture) })
                .ToArray();
            return result;
        }

        public Task<PRILALIO.SDK.Contracts.Result> MarkAsUnsubscribed( int modId, int playsetId, FlowData flowData = null)
        {
            // The playset goes in the activationSetId query parameter, because the path names only
            // the subscription.
            return SimpleCall("unsubscribe from a mod", RESTMethod.DELETE, $"subscriptions/{modId}", null, flowData,
                new KeyValuePair<string, string>("activationSetId", playsetId.ToString(CultureInfo.InvariantCulture)));
        }

        public async Task<GetDetailsResult> GetDetails( int modId, string version = null, string os = null, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<GetDetailsResult>("get the details of a mod");
            }

            Network.Models.Response response = await Send(RESTMethod.GET, $"{modId}", null, fd,
                new KeyValuePair<string, string>("version", version),
                new KeyValuePair<string, string>("os", os)).ConfigureAwait(false);
            PRILALIOResponseParser<DetailsFilterResponse> parser = CreateResponseParser<DetailsFilterResponse>(response, fd);
            GetDetailsResult result = parser.GetResultObject<GetDetailsResult>();
            // A successful reply without modDetail is turned into a NoMod failure, so a successful
            // result always carries a Mod.
            if (result.Success)
            {
                if (parser.GetResponse()?.modDetail == null)
                {
                    return Failure<GetDetailsResult>(Contracts.Enums.Errors.NotFound.NoMod, "No details for mod " + modId);
                }

                result.Mod = parser.GetResponse().modDetail.ToModDetails();
            }

            return result;
        }

        public async Task<GetGameDataResult> GetGameData( FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<GetGameDataResult>("get the mods game data");
            }

            // The game is named by the context namespace, so the data is always for the running
            // game.
            Network.Models.Response response = await Send(RESTMethod.GET, "game", null, fd,
                new KeyValuePair<string, string>("game", _context.Namespace)).ConfigureAwait(false);
            // The parser here only decides success. The game data itself is read below by
            // deserializing the raw UTF-8 body into the wrapper type and taking its game member.
            GetGameDataResult result = CreateResponseParser(response, fd).GetResultObject<GetGameDataResult>();
            if (!result.Success)
            {
                return result;
            }

            GameDataResponse game = JSONParser.FromJson<GetGameDataResponse>(Encoding.UTF8.GetString(response.Body))?.game;
            if (game == null)
            {
                return Failure<GetGameDataResult>(Contracts.Enums.Errors.NotFound.NoResource, "The reply holds no game data");
            }

            result.Name = game.name;
            result.Extension = game.extension;
            // Tags are keyed by id. Tags that are null or have a null id are skipped, and a
            // repeated id keeps the last tag.
            foreach (InternalModTag tag in game.tags ?? new InternalModTag[0])
            {
                if (tag?.id != null)
                {
                    result.Tags[tag.id] = new ModTag { Id = tag.id, DisplayName = tag.displayName };
                }
            }

            // If the reply has no actions block, a fresh InternalModGameActions is used, so every
            // flag takes that type's defaults instead of failing.
            InternalModGameActions actions = game.actions ?? new InternalModGameActions();
            result.Actions = new GameActions
            {
                Install = actions.install,
                Enable = actions.enable,
                Rate = actions.rate,
                Publish = actions.publish,
                Download = actions.download,
                Report = actions.report,
                SelectVersion = actions.selectVersion,
                SetActivationOrder = actions.setActivationOrder,
                ActivationSets = actions.activationSets,
                View = actions.view,
                ModDependencies = actions.modDependencies,
                MultipleForumThreads = actions.multipleForumThreads,
                LooseModFilesSupport = actions.looseModFilesSupport
            };
            return result;
        }

        public async Task<GetModVersionsResult> GetVersions( int modId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<GetModVersionsResult>("get the versions of a mod");
            }

            Network.Models.Response response = await Send(RESTMethod.GET, $"{modId}/versions", null, fd).ConfigureAwait(false);
            PRILALIOResponseParser<ModVersionResponse> parser = CreateResponseParser<ModVersionResponse>(response, fd);
            GetModVersionsResult result = parser.GetResultObject<GetModVersionsResult>();
            if (result.Success)
            {
                // Version ids become invariant strings, e.g. 12 becomes "12". The created date is
                // parsed with the method and field names passed along with the flow data.
                result.Versions = (parser.GetResponse()?.modVersions ?? new List<VersionResponse>()).Select(v => new ModVersionResult
                {
                    Id = v.id.ToString(CultureInfo.InvariantCulture),
                    CreatedDate = ParseDateTime(v.created, nameof(GetVersions), "version.created", fd),
                    Size = v.size
                }).ToList();
            }

            return result;
        }

        public async Task<ModSearchResult> Search( SearchData searchData, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ModSearchResult>("search mods");
            }

            // A null search is replaced by a default SearchData, so every field below can be read.
            // The search is always limited to this game's namespace.
            searchData = searchData ?? new SearchData();
            var request = new SearchRequest
            {
                gameNames = new[] { _context.Namespace },
                searchQuery = searchData.searchQuery,
                author = searchData.author,
                requiredVersion = searchData.requiredVersion,
                tags = searchData.tags?.ToArray(),
                page = searchData.page,
                pageSize = searchData.pageSize,
                sortBy = searchData.sortBy.GetSortString(),
                orderBy = searchData.orderBy.GetSearchOrderString(),
                onlyModsByMe = searchData.onlyModsByMe,
                states = searchData.states?.Select(s => s.GetModState()).ToArray()
            };
            Network.Models.Response response = await Send(RESTMethod.POST, "search", request, fd).ConfigureAwait(false);
            PRILALIOResponseParser<SearchResponse> parser = CreateResponseParser<SearchResponse>(response, fd);
            ModSearchResult result = parser.GetResultObject<ModSearchResult>();
            if (result.Success)
            {
                result.Mods = (parser.GetResponse()?.mods ?? new SearchModResponse[0]).Select(m => m.ToModSearch()).ToList();
                // When the reply has no total, the count of mods on this page is used. For
                // example, 7 returned mods with no totalCount give TotalCount 7.
                result.TotalCount = parser.GetResponse()?.totalCount ?? result.Mods.Count;
            }

            return result;
        }

        public Task<PRILALIO.SDK.Contracts.Result> Report( int modId, ReportReason reason, string description, FlowData flowData = null)
        {
            // The mod id is sent both in the path and, as a string, in the body.
            var request = new ReportRequest
            {
                modId = modId.ToString(CultureInfo.InvariantCulture),
                reason = reason.GetReportReason(),
                description = description
            };
            return SimpleCall("report a mod", RESTMethod.POST, $"{modId}/report", request, flowData);
        }

        public async Task<RateResult> Rate( int modId, int rating, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<RateResult>("rate a mod");
            }

            Network.Models.Response response = await Send(RESTMethod.POST, $"{modId}/rating", new UserRatingRequest { rating = rating }, fd).ConfigureAwait(false);
            PRILALIOResponseParser<RatingResponse> parser = CreateResponseParser<RatingResponse>(response, fd);
            RateResult result = parser.GetResultObject<RateResult>();
            if (result.Success)
            {
                // The reply's rating becomes the average, or 0 when the reply has no body.
                result.AverageRating = parser.GetResponse()?.rating ?? 0;
            }

            return result;
        }

        public async Task<GetUserRatingResult> GetUserRating( int modId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<GetUserRatingResult>("get a mod rating");
            }

            Network.Models.Response response = await Send(RESTMethod.GET, $"{modId}/rating", null, fd).ConfigureAwait(false);
            PRILALIOResponseParser<RatingResponse> parser = CreateResponseParser<RatingResponse>(response, fd);
            GetUserRatingResult result = parser.GetResultObject<GetUserRatingResult>();
            if (result.Success)
            {
                // This reads the same rating DTO as Rate, but from a GET, and stores the value as
                // the player's own rating. It is 0 when the reply has no body.
                result.Rating = parser.GetResponse()?.rating ?? 0;
            }

            return result;
        }

        public async Task<ModDependenciesResult> GetAllDependencies( List<int> mods, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ModDependenciesResult>("get mod dependencies");
            }

            // Ids are sent as one comma-joined query value. For example, [4, 7, 9] becomes
            // "4,7,9", and a null list becomes an empty string.
            Network.Models.Response response = await Send(RESTMethod.GET, "dependencies", null, fd,
                new KeyValuePair<string, string>("modIds", string.Join(",", mods ?? new List<int>()))).ConfigureAwait(false);
            PRILALIOResponseParser<DependenciesResponse> parser = CreateResponseParser<DependenciesResponse>(response, fd);
            ModDependenciesResult result = parser.GetResultObject<ModDependenciesResult>();
            if (result.Success)
            {
                result.Dependencies = (parser.GetResponse()?.mods ?? new DependencyResponse[0]).Select(d => d.ToModDependency()).ToList();
            }

            return result;
        }

        public async Task<ModDependenciesResult> GetDependencyCandidates( int modId, string searchQuery = null, int? amount = null, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ModDependenciesResult>("get dependency candidates");
            }

            var request = new DependencyCandidatesRequest { modId = modId, searchString = searchQuery, amount = amount };
            Network.Models.Response response = await Send(RESTMethod.POST, "dependencies/candidates", request, fd).ConfigureAwait(false);
            PRILALIOResponseParser<DependencyCandidatesResponse> parser = CreateResponseParser<DependencyCandidatesResponse>(response, fd);
            ModDependenciesResult result = parser.GetResultObject<ModDependenciesResult>();
            if (result.Success)
            {
                // Candidates carry only an id and a name, so every entry is typed
                // DependencyType.Mod.
                result.Dependencies = (parser.GetResponse()?.mods ?? new SimplifiedDependencyResponse[0]).Select(d => new ModDependencyResult
                {
                    Id = d.id,
                    DisplayName = d.name,
                    Type = DependencyType.Mod
                }).ToList();
            }

            return result;
        }

        public Task<PRILALIO.SDK.Contracts.Result> SetLoadOrder( List<ModLoadOrder> modActivationOrderList, int playsetId, FlowData flowData = null)
        {
            // Each entry sends its mod's id and its load order. An entry whose Mod is null is sent
            // with id 0.
            var request = new ActivationOrderRequest
            {
                activationSetId = playsetId,
                mods = (modActivationOrderList ?? new List<ModLoadOrder>()).Select(o => new ModOrderPairRequest { id = o.Mod?.Id ?? 0, order = o.LoadOrder }).ToArray()
            };
            return SimpleCall("set the load order", RESTMethod.POST, $"playsets/{playsetId}/order", request, flowData);
        }

        public async Task<LoadOrderResult> ResetLoadOrder( int playsetId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<LoadOrderResult>("reset the load order");
            }

            // The request names the game as well as the playset.
            var request = new ResetActivationOrderRequest { activationSetId = playsetId, gameName = _context.Namespace };
            Network.Models.Response response = await Send(RESTMethod.POST, $"playsets/{playsetId}/order/reset", request, fd).ConfigureAwait(false);
            PRILALIOResponseParser<ResetActivationOrderResponse> parser = CreateResponseParser<ResetActivationOrderResponse>(response, fd);
            LoadOrderResult result = parser.GetResultObject<LoadOrderResult>();
            if (result.Success)
            {
                // If the reply has no body, the chain yields null and an empty order list is
                // returned.
                result.OrderList = parser.GetResponse()?.mods.ToLoadOrder() ?? new List<ModLoadOrder>();
            }

            return result;
        }

        public async Task<CreatePlaysetResult> CreatePlayset( string playsetName, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<CreatePlaysetResult>("create a playset");
            }

            Network.Models.Response response = await Send(RESTMethod.POST, "playsets", new CreatePlaysetRequest { name = playsetName, game = _context.Namespace }, fd).ConfigureAwait(false);
            PRILALIOResponseParser<CreatePlaysetResponse> parser = CreateResponseParser<CreatePlaysetResponse>(response, fd);
            CreatePlaysetResult result = parser.GetResultObject<CreatePlaysetResult>();
            if (result.Success)
            {
                // A missing id becomes 0. A missing name falls back to the name that was
                // requested.
                result.PlaysetId = parser.GetResponse()?.id ?? 0;
                result.Name = parser.GetResponse()?.name ?? playsetName;
            }

            return result;
        }

        public async Task<RenamePlaysetResult> RenamePlayset( int playsetId, string playsetName, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<RenamePlaysetResult>("rename a playset");
            }

            Network.Models.Response response = await Send(RESTMethod.PUT, $"playsets/{playsetId}", new RenamePlaysetRequest { name = playsetName }, fd).ConfigureAwait(false);
            PRILALIOResponseParser<RenamePlaysetResponse> parser = CreateResponseParser<RenamePlaysetResponse>(response, fd);
            RenamePlaysetResult result = parser.GetResultObject<RenamePlaysetResult>();
            if (result.Success)
            {
                // The reply's values win. The requested id and name are used when the reply leaves
                // them out.
                result.PlaysetId = parser.GetResponse()?.id ?? playsetId;
                result.Name = parser.GetResponse()?.name ?? playsetName;
            }

            return result;
        }

        public Task<PRILALIO.SDK.Contracts.Result> DeletePlayset( int playsetId , FlowData flowData = null)
        {
            return SimpleCall("delete a playset", RESTMethod.DELETE, $"playsets/{playsetId}", null, flowData);
        }

        public async Task<ListAllPlaysetsResult> ListAllPlaysets( FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ListAllPlaysetsResult>("list the playsets");
            }

            // Only playsets of the current game, taken from the context namespace, are asked for.
            Network.Models.Response response = await Send(RESTMethod.GET, "playsets", null, fd,
                new KeyValuePair<string, string>("game", _context.Namespace)).ConfigureAwait(false);
            PRILALIOResponseParser<ListAllPlaysetsResponse> parser = CreateResponseParser<ListAllPlaysetsResponse>(response, fd);
            ListAllPlaysetsResult result = parser.GetResultObject<ListAllPlaysetsResult>();
            if (result.Success)
            {
                result.AllPlaysets = (parser.GetResponse()?.sets ?? new ListPlaysetResponse[0]).Select(p => p.ToPlayset()).ToList();
            }

            return result;
        }

        public async Task<ListSubscribedModsInPlaysetResult> ListModsInPlayset( int playsetId, int? limit = null, int? page = null, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ListSubscribedModsInPlaysetResult>("list the mods of a playset");
            }

            // A null limit or page is passed as a null query value. The numbers that are given are
            // formatted invariantly.
            Network.Models.Response response = await Send(RESTMethod.GET, $"playsets/{playsetId}/mods", null, fd,
                new KeyValuePair<string, string>("limit", limit?.ToString(CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("page", page?.ToString(CultureInfo.InvariantCulture))).ConfigureAwait(false);
            PRILALIOResponseParser<ListModsInPlaysetResponse> parser = CreateResponseParser<ListModsInPlaysetResponse>(response, fd);
            ListSubscribedModsInPlaysetResult result = parser.GetResultObject<ListSubscribedModsInPlaysetResult>();
            if (result.Success)
            {
                ListModsInPlaysetResponse body = parser.GetResponse();
                result.Mods = (body?.mods ?? new ModInPlaysetResponse[0]).Select(m => m.ToPlaysetMod()).ToList();
                // Each paging field prefers the reply, then the request, then a fallback. For
                // example, a reply without page or limit, a null page, limit 20 and 5 mods give
                // Page = Constants.DefaultPlaysetPage and Limit 20. With limit also null, Limit
                // becomes 5, and TotalCount falls back to 5 as well.
                result.TotalCount = body?.count ?? result.Mods.Count;
                result.Page = body?.page ?? page ?? Constants.DefaultPlaysetPage;
                result.Limit = body?.limit ?? limit ?? result.Mods.Count;
            }

            return result;
        }

        public async Task<ListSubscribedResult> GetAllSubscribed( FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<ListSubscribedResult>("list the subscribed mods");
            }

            Network.Models.Response response = await Send(RESTMethod.GET, "subscriptions", null, fd,
                new KeyValuePair<string, string>("game", _context.Namespace)).ConfigureAwait(false);
            PRILALIOResponseParser<SubscribedResponse> parser = CreateResponseParser<SubscribedResponse>(response, fd);
            ListSubscribedResult result = parser.GetResultObject<ListSubscribedResult>();
            if (result.Success)
            {
                result.Mods = (parser.GetResponse()?.mods ?? new SubscribedModResponse[0]).Select(m => m.ToModDetails()).ToList();
                // The latest update time is parsed from the reply's string. A missing body passes
                // null to ParseDateTime.
                result.LatestUpdate = ParseDateTime(parser.GetResponse()?.latestUpdate, nameof(GetAllSubscribed), "latestUpdate", fd);
            }

            return result;
        }

        public async Task<PublishResult> Publish( PublishRequest inputData, bool v2 = false, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishResult>("publish a mod");
            }

            // The v2 flag only switches the path to "v2/publish". The request object is sent
            // unchanged.
            Network.Models.Response response = await Send(RESTMethod.POST, v2 ? "v2/publish" : "publish", inputData, fd).ConfigureAwait(false);
            PRILALIOResponseParser<PublishResponse> parser = CreateResponseParser<PublishResponse>(response, fd);
            PublishResult result = parser.GetResultObject<PublishResult>();
            if (result.Success)
            {
                // A missing mod id becomes 0, and a missing reply gives ModState.Unknown.
                result.ModId = parser.GetResponse()?.modId ?? 0;
                result.State = parser.GetResponse()?.state.GetModState() ?? ModState.Unknown;
            }

            return result;
        }

        public async Task<PublishUpdateResult> PublishUpdate( PublishUpdateRequest inputData, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishUpdateResult>("update a published mod");
            }

            Network.Models.Response response = await Send(RESTMethod.POST, "publish/update", inputData, fd).ConfigureAwait(false);
            PRILALIOResponseParser<PublishUpdateResponse> parser = CreateResponseParser<PublishUpdateResponse>(response, fd);
            PublishUpdateResult result = parser.GetResultObject<PublishUpdateResult>();
            if (result.Success)
            {
                // The mod id comes from the request's string, not from the reply. "42" gives 42,
                // and null or non-numeric text gives 0. The user-named version is also echoed from
                // the request.
                result.ModId = int.TryParse(inputData?.modId, out int modId) ? modId : 0;
                result.ModVersion = parser.GetResponse()?.modVersion;
                result.State = parser.GetResponse()?.state.GetModState() ?? ModState.Unknown;
                result.UserModVersion = inputData?.userModVersion;
            }

            return result;
        }

        public async Task<PublishModVersionResult> PublishNewModVersion( PublishNewModVersionRequest inputData, int modId, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishModVersionResult>("publish a mod version");
            }

            Network.Models.Response response = await Send(RESTMethod.POST, $"{modId}/versions", inputData, fd).ConfigureAwait(false);
            PRILALIOResponseParser<PublishNewModVersionResponse> parser = CreateResponseParser<PublishNewModVersionResponse>(response, fd);
            PublishModVersionResult result = parser.GetResultObject<PublishModVersionResult>();
            if (result.Success)
            {
                PublishNewModVersionResponse body = parser.GetResponse();
                // Reply values win. The mod id and user-named version fall back to what was sent,
                // and a missing body gives ModState.Unknown.
                result.ModId = body?.modId ?? modId;
                result.ModVersion = body?.version;
                result.UserModVersion = body?.userNamedVersion ?? inputData?.userModVersion;
                result.State = body?.state.GetModState() ?? ModState.Unknown;
            }

            return result;
        }

        public async Task<PublishModVersionResult> PatchModVersion( PatchModVersionRequest inputData, int modId, string version, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<PublishModVersionResult>("update a mod version");
            }

            // The version is URL-escaped into the path. A null version becomes an empty segment,
            // giving "{modId}/versions/".
            Network.Models.Response response = await Send(RESTMethod.PATCH, $"{modId}/versions/{Uri.EscapeDataString(version ?? "")}", inputData, fd).ConfigureAwait(false);
            PRILALIOResponseParser<PatchModVersionResponse> parser = CreateResponseParser<PatchModVersionResponse>(response, fd);
            PublishModVersionResult result = parser.GetResultObject<PublishModVersionResult>();
            if (result.Success)
            {
                result.ModId = parser.GetResponse()?.modId ?? modId;
                result.ModVersion = parser.GetResponse()?.version;
                result.UserModVersion = inputData?.userModVersion;
            }

            return result;
        }

        public Task<PRILALIO.SDK.Contracts.Result> Unpublish( int modId, FlowData flowData = null)
        {
            // The mod id travels in the body as a string, and the path is the fixed "unpublish".
            return SimpleCall("unpublish a mod", RESTMethod.POST, "unpublish", new UnpublishRequest { modId = modId.ToString(CultureInfo.InvariantCulture) }, flowData);
        }

        public async Task<PRILALIO.SDK.Contracts.Result> UploadFile( FileType filetype, string uuid, string absoluteFilePath, TransferStatus transferStatus, Stream fileStream, byte[] body = null, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn("upload a mod file");
            }

            // The file goes to files/{type}/{uuid}, and only the file name is sent as the name
            // query. For example, "/data/mods/a/readme.txt" gives "readme.txt". The raw bytes are
            // sent as an octet stream.
            RequestBuilder builder = await CreateRequestBuilder(fd)
                .SetHostType(HostTypes.HostType.Mods)
                .SetPath($"files/{filetype.GetFileType()}/{Uri.EscapeDataString(uuid ?? "")}")
                .AddQuery("name", Path.GetFileName(absoluteFilePath ?? ""))
                .SetMethod(RESTMethod.PUT)
                .SetContentType(ContentType.OctetStream)
                .SetSessionAuthHeader()
                .ConfigureAwait(false);
            // Sending, error mapping and transfer cleanup are shared with the presigned upload in
            // Upload.
            return await Upload(builder, absoluteFilePath, transferStatus, fileStream, body, fd).ConfigureAwait(false);
        }

        public Task<PRILALIO.SDK.Contracts.Result> DeleteFile( FileType filetype, string uuid, string filePath, FlowData flowData = null)
        {
            // The file is named the same way as in UploadFile: the path, plus the file name part
            // of filePath.
            return SimpleCall("delete a mod file", RESTMethod.DELETE, $"files/{filetype.GetFileType()}/{Uri.EscapeDataString(uuid ?? "")}", null, flowData,
                new KeyValuePair<string, string>("name", Path.GetFileName(filePath ?? "")));
        }

        public async Task<GetPresignedUrlResult> GetPresignedUrl( string modGuid, string fileName, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn<GetPresignedUrlResult>("get an upload address");
            }

            // The mod guid is sent as modName, and the game is the context namespace.
            var request = new GetPresignedUrlRequest { gameName = _context.Namespace, modName = modGuid, fileName = fileName };
            Network.Models.Response response = await Send(RESTMethod.POST, "files/presigned", request, fd).ConfigureAwait(false);
            PRILALIOResponseParser<GetPresignedUrlResponse> parser = CreateResponseParser<GetPresignedUrlResponse>(response, fd);
            GetPresignedUrlResult result = parser.GetResultObject<GetPresignedUrlResult>();
            if (result.Success)
            {
                GetPresignedUrlResponse responseBody = parser.GetResponse();
                // Reply values win, with the requested guid and name as fallbacks. The content
                // type string is mapped to the enum, and unknown or missing values become
                // OctetStream.
                result.ModGuid = responseBody?.modName ?? modGuid;
                result.FileName = responseBody?.fileName ?? fileName;
                result.PresignedUrl = responseBody?.presignedUrl;
                result.ContentType = ToContentType(responseBody?.contentType);
            }

            return result;
        }

        public async Task<PRILALIO.SDK.Contracts.Result> UploadFileToPresignedUrl( string url, string absolutePath, ContentType contentType, TransferStatus transferStatus, Stream fileStream, byte[] body = null, FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            // The host type None lets the full URL act as the path. This call has no login check
            // and no session header, and the content type is the one the caller gives.
            RequestBuilder builder = CreateRequestBuilder(fd)
                .SetHostType(HostTypes.HostType.None)
                .SetPath(url)
                .SetMethod(RESTMethod.PUT)
                .SetContentType(contentType);
            return await Upload(builder, absolutePath, transferStatus, fileStream, body, fd).ConfigureAwait(false);
        }

        private async Task<PRILALIO.SDK.Contracts.Result> Upload(RequestBuilder builder, string absolutePath, TransferStatus transferStatus, Stream fileStream, byte[] body, FlowData fd)
        {
            Network.Models.Response response;
            try
            {
                // A byte array given by the caller is sent whole, and no stream is opened.
                if (body != null)
                {
                    response = await builder.SetBody(body).Send().ConfigureAwait(false);
                }
                else
                {
                    // The caller's stream is used when given. Otherwise the file at absolutePath
                    // is opened. The stream's length is reported to the transfer status before any
                    // data is sent.
                    Stream stream = fileStream ?? _context.FileIO.CreateReadStream(absolutePath, fd);
                    transferStatus?.SetSize((ulong)stream.Length);
                    // The chunk size comes from the config, or 32 * 1024 = 32768 bytes when none
                    // is set.
                    var chunkHandler = new UploadChunkHandler(transferStatus, _context.Config.ChunkSize ?? 32 * 1024, stream, absolutePath);
                    response = await builder.SetChunkHandler(chunkHandler).Send().ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // Any exception is reported as FileIOError with the path and message, including
                // one thrown while sending.
                return Failure<PRILALIO.SDK.Contracts.Result>(Contracts.Enums.Errors.InternalError.FileIOError, "Could not read " + absolutePath + ": " + e.Message);
            }
            finally
            {
                // The transfer is always unregistered from the HTTP layer by service type and id,
                // on success, error or exception.
                if (transferStatus != null)
                {
                    _context.HTTP.RemoveOngoingTransfer(ETransferType.Upload, transferStatus.ServiceType, transferStatus.Id);
                }
            }

            // Any 2xx status counts as success without reading the body. Only other statuses are
            // parsed for an error.
            if (response.StatusCode >= 200 && response.StatusCode <= 299)
            {
                return PRILALIO.SDK.Contracts.Result.ResultSuccessful();
            }

            return CreateResponseParser(response, fd, false).GetResultObject();
        }

        private async Task<PRILALIO.SDK.Contracts.Result> SimpleCall(string action, RESTMethod method, string path, object body, FlowData flowData, params KeyValuePair<string, string>[] query)
        {
            // This shared path serves every call that returns a plain result: copy the flow data,
            // check login, send, and parse the generic result.
            var fd = new FlowData(flowData);
            if (!await _context.GetLoggedIn().ConfigureAwait(false))
            {
                return NotLoggedIn(action);
            }

            Network.Models.Response response = await Send(method, path, body, fd, query).ConfigureAwait(false);
            return CreateResponseParser(response, fd).GetResultObject();
        }

        private async Task<Network.Models.Response> Send(RESTMethod method, string path, object body, FlowData fd, params KeyValuePair<string, string>[] query)
        {
            // Every request built here targets the Mods host.
            RequestBuilder builder = CreateRequestBuilder(fd)
                .SetHostType(HostTypes.HostType.Mods)
                .SetPath(path)
                .SetMethod(method);
            // Query pairs are added in the order given.
            foreach (KeyValuePair<string, string> parameter in query)
            {
                builder.AddQuery(parameter.Key, parameter.Value);
            }

            // Only a non-null body is set, so GET and DELETE calls without a payload send no body.
            if (body != null)
            {
                builder.SetBody(body);
            }

            // The session auth header is added asynchronously as the last step, after path, query
            // and body are set.
            builder = await builder.SetSessionAuthHeader().ConfigureAwait(false);
            return await builder.Send().ConfigureAwait(false);
        }

        private static MarkAsSubscribedRequest ToModList(List<int> modIds, int playsetId)
        {
            // Only ids are filled in, so each mod's version is left at its default.
            return new MarkAsSubscribedRequest
            {
                activationSetId = playsetId,
                mods = (modIds ?? new List<int>()).Select(id => new ModSubscribeRequest { id = id }).ToArray()
            };
        }

        private static ContentType ToContentType(string contentType)
        {
            // All ContentType values are scanned, and the first whose string matches the input
            // ignoring letter case is returned. Null or unmatched input gives OctetStream.
            foreach (ContentType candidate in Enum.GetValues(typeof(ContentType)))
            {
                if (string.Equals(candidate.ToContentTypeString(), contentType, StringComparison.OrdinalIgnoreCase))
                {
                    return candidate;
                }
            }

            return ContentType.OctetStream;
        }

        private static T Failure<T>(Enum error, string details) where T : PRILALIO.SDK.Contracts.Result, new()
        {
            // Builds an empty result of the requested type marked as failed, with the given error
            // code and details.
            return new T
            {
                Success = false,
                Error = new Error(error, details)
            };
        }
    }
}
