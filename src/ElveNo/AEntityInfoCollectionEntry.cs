namespace ElveNo
{
    /// <summary>
    /// One entry of a list of buildable entity types (or a divider between groups).
    /// </summary>
    public class AEntityInfoCollectionEntry
    {
        public AEntityInfo EntityInfo;
        public ProductionFilter FakeUpgradeFilterType = ProductionFilter.PF_None;
        public bool Divider;
        public int Count;
    }
}
