/*
 * A Result subtype for mods cache failures that adds a file IO status; its copying constructor
 * carries over the request id, success flag and error.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Service.Mods
{
	internal class ModsCacheError : Result
	{
		#region Framework Internals

		public FileIOStatus FileIoStatus { get; set; }

		#endregion

		#region Constructors

		public ModsCacheError() { }

		public ModsCacheError(Result result)
		{
			RequestId = result.RequestId;
			Success   = result.Success;
			Error     = result.Error;
		}

		#endregion
	}
}
