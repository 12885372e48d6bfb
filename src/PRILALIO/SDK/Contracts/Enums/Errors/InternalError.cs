/*
 * Internal subcodes 0 to 7: third-party, database, disk, file, remote logout, InternalError,
 * PlatypatchError.
 */
namespace PRILALIO.SDK.Contracts.Enums.Errors
{
	public enum InternalError
	{
		ThirdPartyException = 0,
		DBError = 1,
		DiskFullError = 2,
		DiskPermissionError = 3,
		FileIOError = 4,
		RemoteLogoutFailed = 5,
		InternalError = 6,
		PlatypatchError = 7
	}
}
