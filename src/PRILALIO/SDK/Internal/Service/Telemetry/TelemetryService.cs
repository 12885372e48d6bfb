/*
 * Sends gameplay events, but only while IsEnabled holds; Start, Exit and Send all check it first.
 * Start runs three steps in order: it fetches the pseudonym, stores it in the context through
 * SetTelemetryData, and loads the event whitelist, then sends the "start" event. SendEvents reads
 * the user id and its type back from the context for every request, so ordinary events are
 * expected after Start. Send filters events against the whitelist locally and merges these local
 * rejections with the rejections the server reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using PRILALIO.SDK.Contracts.Service.Telemetry.Models;
using PRILALIO.SDK.Contracts.Service.Telemetry.Result;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Internal.Service.Telemetry.Enums;
using PRILALIO.SDK.Internal.Service.Telemetry.Request;
using PRILALIO.SDK.Internal.Service.Telemetry.Response;
using PRILALIO.SDK.Internal.Service.Telemetry.Result;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using PRILALIO.SDK.Util;
using TinyJson;

namespace PRILALIO.SDK.Internal.Service.Telemetry
{
	/// <summary>
	/// Sends gameplay events under the player's pseudonym. Sending is allowed when standard
	/// telemetry is on and either the legal checks are skipped by config, or the age check has
	/// passed and every legal document has been viewed. Start fetches the pseudonym and the
	/// event whitelist and sends the required start event; Exit sends the exit event.
	/// </summary>
	[Preserve]
	internal class TelemetryService : InternalService, ITelemetryService, ITelemetryEnabler
	{
		internal const string StartEventName = "start";
		internal const string ExitEventName = "exit";

		private readonly IPseudonymizationService _pseudonymizationService;
		/// <summary>
		/// Both flags start false, and only the ITelemetryEnabler calls change them. The
		/// legal-documents flag can only ever become true; the age flag follows each
		/// SetAgeCheckStatus call.
		/// </summary>
		private bool _ageCheckPassed;
		private bool _legalDocumentsViewed;
		/// <summary>
		/// This stays null until Start succeeds. IsWhitelisted treats null as "allow everything".
		/// </summary>
		private List<string> _whitelist;

		[Preserve]
		public TelemetryService(Context context, IPseudonymizationService pseudonymizationService) : base("Telemetry", context)
		{
			_pseudonymizationService = pseudonymizationService;
		}

		/// <summary>
		/// The flags are compared with true, so any other value disables telemetry. For example,
		/// with telemetry on, skip off, the age check passed and documents not yet viewed, the
		/// result is false.
		/// </summary>
		public bool IsEnabled =>
			_context.Config.StandardTelemetryEnabled == true &&
			(_context.Config.SkipLegalChecksAndEnableTelemetry == true || (_ageCheckPassed && _legalDocumentsViewed));

		public Task SetAgeCheckStatus(bool bPositive)
		{
			_ageCheckPassed = bPositive;
			return Task.CompletedTask;
		}

		public Task SetAllLegalDocumentsViewedDone()
		{
			_legalDocumentsViewed = true;
			return Task.CompletedTask;
		}

		public async Task<Contracts.Result> Start()
		{
			// One FlowData is shared by the whitelist fetch and the start event, so their logs
			// belong to one flow.
			var fd = new FlowData();
			if (!IsEnabled)
			{
				return Disabled<Contracts.Result>();
			}

			// Each step that fails returns its own error, cast to Result, and skips the later
			// steps. A failed whitelist fetch therefore leaves _whitelist as it was, while the
			// pseudonym has already been stored.
			PseudonymizationResult pseudonym = await _pseudonymizationService.GetPseudonymizedUserId().ConfigureAwait(false);
			if (!pseudonym.Success)
			{
				return pseudonym.CastTo<Contracts.Result>();
			}

			await _context.SetTelemetryData(pseudonym.PseudonymId, pseudonym.PseudonymIdType).ConfigureAwait(false);

			EventsWhitelistResult whitelist = await GetWhitelist(fd).ConfigureAwait(false);
			if (!whitelist.Success)
			{
				return whitelist.CastTo<Contracts.Result>();
			}

			// EventNames is only filled when the response listed events. If it is null, every
			// event passes the whitelist.
			_whitelist = whitelist.EventNames;
			return await SendRequired(RequiredTelemetryCall.Start, fd).ConfigureAwait(false);
		}

		public async Task<Contracts.Result> Exit()
		{
			if (!IsEnabled)
			{
				return Disabled<Contracts.Result>();
			}

			return await SendRequired(RequiredTelemetryCall.Exit, new FlowData()).ConfigureAwait(false);
		}

		public Task<SendResult> Send<T>(T @event) where T : IEvent
		{
			return Send<T>(new List<T> { @event });
		}

		public async Task<SendResult> Send<T>(IList<T> events) where T : IEvent
		{
			var fd = new FlowData();
			if (!IsEnabled)
			{
				return Disabled<SendResult>();
			}

			// A null or empty list fails with MissingParameter before any conversion or network
			// call.
			if (events == null || events.Count == 0)
			{
				return new SendResult
				{
					Success = false,
					Error = new Error(InvalidInput.MissingParameter, "No events to send")
				};
			}

			var rejected = new List<RejectedEvent>();
			var toSend = new List<JsonEvent>();
			// The whitelist is checked against the names of the converted events, not the caller's
			// originals.
			foreach (JsonEvent jsonEvent in ToJsonEvents(events))
			{
				if (IsWhitelisted(jsonEvent.Name))
				{
					toSend.Add(jsonEvent);
				}
				else
				{
					// Field carries the event name for local rejections, whereas server rejections
					// put the server's field value there.
					rejected.Add(new RejectedEvent { Field = jsonEvent.Name, Error = "Event is not whitelisted" });
				}
			}

			// When every event is rejected locally, no request is made and the result is a success
			// that lists only the local rejections.
			SendResult result = toSend.Count > 0
				? await SendEvents(toSend, fd).ConfigureAwait(false)
				: new SendResult { Success = true };
			// Local rejections are inserted ahead of any the server reported.
			result.RejectedEvents.InsertRange(0, rejected);
			return result;
		}

		private async Task<Contracts.Result> SendRequired(RequiredTelemetryCall call, FlowData fd)
		{
			// Only Start and Exit reach this method. Their events skip the whitelist check
			// entirely.
			string name = call == RequiredTelemetryCall.Start ? StartEventName : ExitEventName;
			var payload = new Dictionary<string, object>
			{
				{ "platform", _context.GetPlatform() },
				{ "session_start", _context.SessionStart.ToString("o", Contracts.StandardConstantValues.Defaults.Culture) }
			};
			SendResult result = await SendEvents(new List<JsonEvent> { new JsonEvent { Name = name, Payload = payload } }, fd)
				.ConfigureAwait(false);
			return result.CastTo<Contracts.Result>();
		}

		private async Task<SendResult> SendEvents(List<JsonEvent> events, FlowData fd)
		{
			// The cached player data decides the account id, which is sent only when the player is
			// logged in and is null otherwise.
			PlayerData player = await _context.StateCache.GetPlayerData().ConfigureAwait(false);
			var request = new TelemetrySendRequest
			{
				app_ecosystem = _context.Config.Ecosystem.ToEcosystemString(),
				user_id_type = _context.TelemetryUserIdType,
				user_id = _context.PseudonymizedId,
				paradox_account_id = player.LoggedIn ? player.UserId : null,
				app_version = _context.Config.GameVersion,
				app_checksum = _context.Config.GameChecksum,
				app_session_id = _context.ApplicationSessionId,
				events = events.Select(e => new TelemetryEventRequest
				{
					event_name = e.Name,
					event_payload = e.Payload,
					event_schema_version = e.SchemaVersion
				}).ToArray()
			};

			// The full request JSON, with all event payloads, is logged at debug level only when
			// TelemetryDebugEnabled is true.
			if (_context.Config.TelemetryDebugEnabled == true)
			{
				Log("Telemetry: " + request.ToJson(), LogLevel.L1_Debug, fd);
			}

			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Telemetry)
				.SetPath("events")
				.SetMethod(RESTMethod.POST)
				.SetContentType(ContentType.JSON)
				.SetBody(request)
				.Send()
				.ConfigureAwait(false);

			PRILALIOResponseParser<TelemetrySendResponse> parser = CreateResponseParser<TelemetrySendResponse>(response, fd);
			SendResult result = parser.GetResultObject<SendResult>();
			// Server rejections are read only on success, and a missing rejected list adds
			// nothing.
			if (result.Success && parser.GetResponse().rejected != null)
			{
				result.RejectedEvents.AddRange(parser.GetResponse().rejected
					.Select(r => new RejectedEvent { Field = r.field, Error = r.value }));
			}

			return result;
		}

		private async Task<EventsWhitelistResult> GetWhitelist(FlowData fd)
		{
			Network.Models.Response response = await CreateRequestBuilder(fd)
				.SetHostType(HostTypes.HostType.Telemetry)
				.SetPath("whitelist")
				.SetMethod(RESTMethod.GET)
				.Send()
				.ConfigureAwait(false);

			PRILALIOResponseParser<EventsWhitelistResponse> parser = CreateResponseParser<EventsWhitelistResponse>(response, fd);
			EventsWhitelistResult result = parser.GetResultObject<EventsWhitelistResult>();
			if (result.Success && parser.GetResponse().events != null)
			{
				result.EventNames = parser.GetResponse().events.ToList();
			}

			return result;
		}

		/// <summary>
		/// No whitelist yet (Start not run), an empty one, or one holding "*" lets every event
		/// through.
		/// </summary>
		private bool IsWhitelisted(string eventName)
		{
			return _whitelist == null || _whitelist.Count == 0 || _whitelist.Contains("*") || _whitelist.Contains(eventName);
		}

		/// <summary>
		/// Each JsonEvent is rebuilt as a new instance that shares the caller's Payload object.
		/// KeyValueEvents go through the V2-to-V3 transformation. Any other IEvent keeps only its
		/// name, so it is sent without a payload or schema version.
		/// </summary>
		private static List<JsonEvent> ToJsonEvents<T>(IList<T> events) where T : IEvent
		{
			var list = new List<JsonEvent>();
			foreach (T e in events)
			{
				switch (e)
				{
					case JsonEvent json:
						list.Add(new JsonEvent { Name = json.Name, Payload = json.Payload, SchemaVersion = json.SchemaVersion });
						break;
					case KeyValueEvent keyValue:
						list.AddRange(new List<KeyValueEvent> { keyValue }.TransformV2EventsToV3Format());
						break;
					default:
						list.Add(new JsonEvent { Name = e.Name });
						break;
				}
			}

			return list;
		}

		/// <summary>
		/// This one error shape serves every entry point while IsEnabled is false.
		/// </summary>
		private T Disabled<T>() where T : Contracts.Result, new()
		{
			return new T
			{
				Success = false,
				Error = new Error(InvalidState.TelemetryDisabled, "Telemetry is disabled")
			};
		}
	}
}
