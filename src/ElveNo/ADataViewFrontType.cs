namespace ElveNo
{
    /// <summary>
    /// Kind of front in the AI's data view.
    /// </summary>
    public enum ADataViewFrontType
    {
        DVF_FriendlyRegion,
        DVF_EnemyRegion,
        DVF_NeutralRegion,
    }
}
