namespace ElveNo
{
    /// <summary>
    /// Alternating row styles of the city panel's worker list.
    /// </summary>
    public enum ACityPanelWorkerRowType
    {
        WRT_A,
        WRT_B,
    }
}
