/*
 * Enumerates map editor file actions (none, save or load), with MEFA_None as the default.
 */
namespace ElveNo
{
    public enum AMapEditorFileAction
    {
        MEFA_None,
        MEFA_Save,
        MEFA_Load
    }
}
