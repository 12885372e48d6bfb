namespace ElveNo
{
    /// <summary>
    /// Kind of entry in the crisis history.
    /// </summary>
    public enum ACrisisHistoryEntryType
    {
        CHE_Charge,
        CHE_Started,
        CHE_Ended,
    }
}
