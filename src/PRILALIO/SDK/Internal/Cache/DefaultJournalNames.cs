namespace PRILALIO.SDK.Internal.Cache
{
	/// <summary>
	/// Used to centralize the names of the journals that we have built-in.
	/// </summary>
	internal class DefaultJournalNames
	{
		/// <summary>
		/// Returns the name that the playset journal will be using.
		/// </summary>
		public const string PlaysetJournalName = "playsets";
		/// <summary>
		/// Retrieves the mods journal name.
		/// </summary>
		public const string ModsJournalName = "mods";

		/// <summary>
		/// Journal names must stay unique and stable, or previously cached data will no longer be
		/// found under them.
		/// </summary>
		public const string PlaysetWipMods = "playset_wip_mods";

		public const string PlaysetSubscribedMods = "playset_subscribed_mods";

		public const string PlaysetUnmanagedMods = "playset_unmanaged_mods";
	}
}
