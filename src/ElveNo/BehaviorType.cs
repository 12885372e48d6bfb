/*
 * Enumerates unit behaviours, such as settling, attacking, exploring, trading and gathering
 * arcana. BT_None is the default.
 */
namespace ElveNo {
    public enum BehaviorType {
        BT_None,
        BT_Settle,
        BT_Engineer,
        BT_Attack,
        BT_Explore,
        BT_Prospector,
        BT_Envoy,
        BT_Artist,
        BT_Harvest,
        BT_Merchant,
        BT_GatherArcana,
        BT_MasterArtist,
    }
}
