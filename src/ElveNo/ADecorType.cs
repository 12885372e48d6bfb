namespace ElveNo
{
    /// <summary>
    /// How a terrain decor layer places its decor.
    /// </summary>
    public enum ADecorType
    {
        DT_NONE,
        DT_NOISE,
        DT_WATERLINE,
    }
}
