namespace PRILALIO.SDK.Contracts.Credential
{
	/// <summary>
	/// Marker for everything that can authenticate a request: email and password, session and
	/// refresh tokens, and the third-party sign-ins.
	/// </summary>
	public interface ICredential
	{
	}
}
