/*
 * Small internal option sets: hashing and text encoding choices, lock outcomes, a cancellation
 * registration kind, and an under-age flag that allows Unknown.
 */
namespace PRILALIO.SDK.Internal.Enums
{
    public enum HashingAlgorithm { MD5, SHA256, SHA512 }
    public enum StringEncoding { ASCII, UTF8, UTF32 }   
    public enum AquireLockStatus { None, Success, ReadFail, WriteFail }
    public enum CancellationTokenRegistrationType { Download }
    public enum UserUnderAge { Yes, No, Unknown };    
}
