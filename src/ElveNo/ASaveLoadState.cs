/*
 * Distinguishes whether a save-load operation is saving or loading.
 */
namespace ElveNo
{
    public enum ASaveLoadState
    {
        SLS_Saving, 
        SLS_Loading
    }
}
