/*
 * Enumerates test validation states (started, failure and success), with TVS_Started as the
 * default.
 */
namespace ElveNo
{
    public enum ATestValidationState
    {
        TVS_Started, 
        TVS_Failure,
        TVS_Success
    }
}
