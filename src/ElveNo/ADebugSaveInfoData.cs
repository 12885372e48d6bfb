namespace ElveNo
{
    /// <summary>
    /// Debug record kept per save in the hotseat lobby's game info.
    /// </summary>
    public class ADebugSaveInfoData
    {
    }
}
