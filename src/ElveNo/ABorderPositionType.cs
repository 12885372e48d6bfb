namespace ElveNo
{
    /// <summary>
    /// How a border segment is placed along a hex edge.
    /// </summary>
    public enum ABorderPositionType
    {
        BPT_CORNER,
        BPT_SPLINE,
        BPT_EXTENDED,
        BPT_SPLINETRANSITION,
        BPT_EXTENDEDSPLINE,
    }
}
