/*
 * Read-only player view built from a CachedData record. Strings, flags and the prompt state are
 * copied, the document list is rebuilt as a new list holding the same Document objects, and the
 * pseudonymized data is copied into a new object.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Service.Legal.Models;
using PRILALIO.SDK.Internal.Cache.Models;

namespace PRILALIO.SDK.Internal.Cache
{
	/// <summary>
	/// A snapshot of the cached player state, taken when it is read; later cache updates do not
	/// change it.
	/// </summary>
	internal class PlayerData : IPlayerData
	{
		/// <summary>
		/// A null document list becomes empty, but null pseudonymized data stays null; records made
		/// by StateCache's Copy never have it null.
		/// </summary>
		public PlayerData(CachedData data)
		{
			UserId = data.UserId;
			CacheUUId = data.CacheUUId;
			LoggedIn = data.LoggedIn;
			UnviewedDocuments = data.UnviewedDocuments == null
				? new List<Document>()
				: new List<Document>(data.UnviewedDocuments);
			ThirdPartyAutoLoginPromptState = data.ThirdPartyAutoLoginPromptState;
			PseudonymizedUserData = data.PseudonymizedUserData == null
				? null
				: new PseudonymizedUserData
				{
					PseudonymizedUserId = data.PseudonymizedUserData.PseudonymizedUserId,
					IdType = data.PseudonymizedUserData.IdType
				};
		}

		public string UserId { get; }
		public string CacheUUId { get; }
		public bool LoggedIn { get; }
		public List<Document> UnviewedDocuments { get; }
		public AutoLoginPromptState ThirdPartyAutoLoginPromptState { get; }
		public PseudonymizedUserData PseudonymizedUserData { get; }
	}
}
