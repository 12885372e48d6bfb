/*
 * Declares the SDK context contract: one property per service (account, achievements, data
 * storage, inventory, legal, loyalty, mods, profile, telemetry, third party), plus Config,
 * Namespace, Platform and an event hub. It also declares calls to list transfers, read storage
 * information, update the configuration and shut down. Shutdown reports through a Result, while
 * UpdateConfig returns a plain Task, so its outcome shows only as completion or a thrown
 * exception.
 */
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Events;
using PRILALIO.SDK.Contracts.Network;
using PRILALIO.SDK.Contracts.Service.Account;
using PRILALIO.SDK.Contracts.Service.Achievements;
using PRILALIO.SDK.Contracts.Service.DataStorage;
using PRILALIO.SDK.Contracts.Service.Generic;
using PRILALIO.SDK.Contracts.Service.Inventory;
using PRILALIO.SDK.Contracts.Service.Legal;
using PRILALIO.SDK.Contracts.Service.Loyalty;
using PRILALIO.SDK.Contracts.Service.Mods;
using PRILALIO.SDK.Contracts.Service.Profile;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using PRILALIO.SDK.Contracts.Service.ThirdParty;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRILALIO.SDK.Contracts
{
	[Attributes.Preserve]
	public interface IContext
	{
		IAccountService Account { get; }
		IAchievementsService Achievements { get; }
		Config Config { get; }
		IDataStorageService DataStorage { get; }
		IInventoryService Inventory { get; }
		ILegalService Legal { get; }
		ILoyaltyService Loyalty { get; }
		IModsService Mods { get; }
		string Namespace { get; }
		Platform Platform { get; }
		IProfileService Profile { get; }
		ITelemetryService Telemetry { get; }
		IThirdPartyService ThirdParty { get; }
		IEventHub Events { get; }

		/// <summary>
		/// All four filters are optional and default to null.
		/// </summary>
		List<ITransferStatus> GetTransfers(ETransferType? transferType = null, ETransferState? state = null,
			ETransferServiceType? serviceType = null, string transferId = null);

		IStorageInformation GetStorageInformation();
		Task<Result> Shutdown();
		Task UpdateConfig(Config cfg);
	}
}
