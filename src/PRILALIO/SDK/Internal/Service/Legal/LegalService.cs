/*
 * Reads legal documents from the Legal host and tracks which of them the player still has to view.
 * Document reads need no login and send no session header, while ListUnviewed and MarkAsViewed
 * need both. ListUnviewed checks the published list against two records, the player's viewed list
 * from the backend and this machine's list in the state cache, and stores the outcome in the
 * player cache; MarkAsViewed writes to the backend first, then to both caches. Whenever the
 * unviewed list ends up empty, telemetry is told that all documents have been viewed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Legal;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Contracts.Service.Legal.Result;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Internal.Service.Legal.Response;
using PRILALIO.SDK.Internal.Service.Telemetry;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Util;

namespace PRILALIO.SDK.Internal.Service.Legal
{
	/// <summary>
	/// Legal documents (notices, privacy policy, EULA) and which of them the player still has to
	/// view. Required documents count as viewed once the backend has recorded them for the
	/// player; documents shown once per install count as viewed once this machine has shown
	/// them.
	/// </summary>
	[Preserve]
	internal class LegalService : InternalService, ILegalService
	{
		[Preserve]
		public LegalService(Context context) : base("Legal", context)
		{
		}

		public async Task<GetDocumentResult> DownloadDocument(string title, string type, Language? lang = default)
		{
			var fd = new FlowData();
			if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(type))
			{
				return new GetDocumentResult
				{
					Success = false,
					Error = new Error(InvalidInput.MissingParameter, "A document title and type are required")
				};
			}

			// Type and title are escaped separately, so a "/" inside either one stays part of its
			// own segment.
			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Legal)
				.SetPath("documents/" + System.Uri.EscapeDataString(type) + "/" + System.Uri.EscapeDataString(title))
				.SetMethod(RESTMethod.GET)
				.AddQuery("lang", GetLanguage(lang))
				.Send()
				.ConfigureAwait(false);

			PRILALIOResponseParser<GetDocumentResponse> parser = CreateResponseParser<GetDocumentResponse>(response, fd);
			GetDocumentResult result = parser.GetResultObject<GetDocumentResult>();
			if (result.Success)
			{
				// A successful reply without a document gives a null Document while Success stays
				// true.
				result.Document = ToDocument(parser.GetResponse().document);
			}

			return result;
		}

		public async Task<GetAllDocumentResult> GetNotices(Language? lang = default)
		{
			// Notices are returned as the whole list of that type, with no login required.
			GetAllDocumentResult all = await GetAllOfType(DocumentType.Notice, lang, new FlowData()).ConfigureAwait(false);
			return all;
		}

		public Task<GetDocumentResult> GetPrivacy(Language? lang = default)
		{
			return GetFirstOfType(DocumentType.Privacy, lang);
		}

		public Task<GetDocumentResult> GetEula(Language? lang = default)
		{
			return GetFirstOfType(DocumentType.Eula, lang);
		}

		/// <summary>
		/// The documents still to be viewed, which are also kept in the player cache until marked
		/// as viewed.
		/// </summary>
		public async Task<ListUnviewedResult> ListUnviewed()
		{
			var fd = new FlowData();
			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn<ListUnviewedResult>("list the unviewed legal documents");
			}

			// The document list is fetched without the session header; only the viewed list below
			// needs it.
			Network.Models.Response listResponse = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Legal)
				.SetPath("documents")
				.SetMethod(RESTMethod.GET)
				.AddQuery("lang", GetLanguage(null))
				.Send()
				.ConfigureAwait(false);
			PRILALIOResponseParser<DocumentListResponse> listParser = CreateResponseParser<DocumentListResponse>(listResponse, fd);
			ListUnviewedResult result = listParser.GetResultObject<ListUnviewedResult>();
			if (!result.Success)
			{
				return result;
			}

			RequestBuilder viewedBuilder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Legal)
				.SetPath("viewed")
				.SetMethod(RESTMethod.GET)
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response viewedResponse = await viewedBuilder.Send().ConfigureAwait(false);
			PRILALIOResponseParser<LegalViewedResponse> viewedParser = CreateResponseParser<LegalViewedResponse>(viewedResponse, fd);
			Contracts.Result viewedResult = viewedParser.GetResultObject();
			if (!viewedResult.Success)
			{
				return viewedResult.CastTo<ListUnviewedResult>();
			}

			// Null lists from either source are read as nothing viewed.
			var viewedByPlayer = new HashSet<string>(viewedParser.GetResponse().viewed ?? new string[0]);
			IMachineData machine = await _context.StateCache.GetMachineData().ConfigureAwait(false);
			var viewedOnMachine = new HashSet<string>(machine.ViewedDocuments ?? new List<string>());

			var unviewed = new List<Document>();
			foreach (SimplifiedDocumentResponse doc in listParser.GetResponse().documents ?? new SimplifiedDocumentResponse[0])
			{
				// Titles alone decide: a once-per-install document is checked against this
				// machine's record, any other against the player's backend record.
				bool viewed = doc.showOncePerInstall ? viewedOnMachine.Contains(doc.title) : viewedByPlayer.Contains(doc.title);
				// Documents that are neither required nor shown once per install are never listed;
				// a required document whose title is in the player's viewed set is skipped as
				// well.
				if ((doc.required || doc.showOncePerInstall) && !viewed)
				{
					unviewed.Add(new Document { Title = doc.title, Type = doc.type });
				}
			}

			// The player cache is overwritten even with an empty list, so it always matches this
			// latest check.
			await _context.StateCache.Player.SetUnviewedDocuments(unviewed).ConfigureAwait(false);
			if (unviewed.Count == 0)
			{
				await MarkAllViewedForTelemetry().ConfigureAwait(false);
			}

			result.Documents = unviewed;
			return result;
		}

		public Task<Contracts.Result> MarkAsViewed(Document document)
		{
			return MarkAsViewed(document?.Title, document?.Type);
		}

		/// <summary>
		/// Records the document as viewed for the player (backend) and on this machine, and drops
		/// it from the cached unviewed list.
		/// </summary>
		public async Task<Contracts.Result> MarkAsViewed(string title, string type)
		{
			var fd = new FlowData();
			if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(type))
			{
				return new Contracts.Result
				{
					Success = false,
					Error = new Error(InvalidInput.MissingParameter, "A document title and type are required")
				};
			}

			if (!await _context.GetLoggedIn().ConfigureAwait(false))
			{
				return NotLoggedIn("mark a legal document as viewed");
			}

			RequestBuilder builder = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Legal)
				.SetPath("viewed")
				.SetMethod(RESTMethod.POST)
				.SetContentType(ContentType.JSON)
				.SetBody(new Dictionary<string, string> { { "title", title }, { "type", type } })
				.SetSessionAuthHeader()
				.ConfigureAwait(false);
			Network.Models.Response response = await builder.Send().ConfigureAwait(false);
			Contracts.Result result = CreateResponseParser(response, fd).GetResultObject();
			if (!result.Success)
			{
				return result;
			}

			// The machine record is updated for every document marked here, not only
			// once-per-install ones, and only after the backend has accepted it.
			await _context.StateCache.Machine.AddViewedDocument(title).ConfigureAwait(false);
			var update = await _context.StateCache.Player.RemoveDocument(title, type).ConfigureAwait(false);
			// No telemetry call is made when RemoveDocument reports no new state; otherwise an
			// empty unviewed list triggers it.
			if (update.NewState != null && update.NewState.UnviewedDocuments.Count == 0)
			{
				await MarkAllViewedForTelemetry().ConfigureAwait(false);
			}

			return result;
		}

		private async Task MarkAllViewedForTelemetry()
		{
			// Only a telemetry object that implements ITelemetryEnabler is notified; any other is
			// left alone.
			if (_context.Telemetry is ITelemetryEnabler enabler)
			{
				await enabler.SetAllLegalDocumentsViewedDone().ConfigureAwait(false);
			}
		}

		private async Task<GetDocumentResult> GetFirstOfType(string type, Language? lang)
		{
			GetAllDocumentResult all = await GetAllOfType(type, lang, new FlowData()).ConfigureAwait(false);
			var result = all.CastTo<GetDocumentResult>();
			if (!all.Success)
			{
				return result;
			}

			// The first document of the type is taken; an empty list becomes a NotFound.NoDocument
			// failure.
			result.Document = all.Documents.FirstOrDefault();
			if (result.Document == null)
			{
				result.Success = false;
				result.Error = new Error(NotFound.NoDocument, "No " + type + " document");
			}

			return result;
		}

		private async Task<GetAllDocumentResult> GetAllOfType(string type, Language? lang, FlowData fd)
		{
			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Legal)
				.SetPath("documents/" + type)
				.SetMethod(RESTMethod.GET)
				.AddQuery("lang", GetLanguage(lang))
				.Send()
				.ConfigureAwait(false);

			PRILALIOResponseParser<GetAllDocumentsResponse> parser = CreateResponseParser<GetAllDocumentsResponse>(response, fd);
			GetAllDocumentResult result = parser.GetResultObject<GetAllDocumentResult>();
			if (result.Success)
			{
				result.Documents = (parser.GetResponse().documents ?? new DocumentResponse[0]).Select(ToDocument).ToList();
			}

			return result;
		}

		private string GetLanguage(Language? lang)
		{
			// The language falls back from the argument to the configured language and then to
			// Language.en, and is sent as an IETF tag.
			return (lang ?? _context.Config.Language ?? Language.en).ToIetfTagLanguageString();
		}

		private static Document ToDocument(DocumentResponse response)
		{
			// A null document maps to null, which callers pass on as a null Document.
			if (response == null)
			{
				return null;
			}

			return new Document
			{
				Title = response.title,
				Type = response.type,
				Text = response.text,
				Language = response.language.GetLanguage(),
				URL = response.url
			};
		}
	}
}
