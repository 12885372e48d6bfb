/*
 * Seeds a KeyRing with the backend environment's root key, flagged as root, and lets Initialize
 * add a repository key to that same ring as a non-root entry.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
	internal class RepoPgpContext : IRepoPgpContext
	{
		public KeyRing KeyRing { get; }

		public RepoPgpContext(BackendEnvironment environment, IMessageValidator messageValidator)
		{
			KeyRing = new KeyRing(messageValidator);
			PgpKeyMessage platypatchRootKey = environment.GetPlatypatchRootKey();
			KeyRing.Add(platypatchRootKey, isRootKey: true);
		}

		public void Initialize(PgpKeyMessage repoKey) => KeyRing.Add(repoKey, isRootKey: false);
	}
}
