/*
 * Callback signature that receives AUIGameParameters by ref, so the handler can overwrite the
 * caller's value.
 */
namespace ElveNo
{
    public delegate void GetGameSettingsDelegate(ref AUIGameParameters gameParameters);
}
