/*
 * Names the external account platforms, plus Unknown, used for third-party account linking.
 */
namespace PRILALIO.SDK.Contracts.Service.ThirdParty.Enums
{
    public enum Provider
    {
        XboxLive,
        PSN,
        NintendoAccount,
        AppleSignIn,
        Google,
        Stadia,
        Unknown
    }
}
