/*
 * Enumerates worker frame kinds: none, goods, other, forage and alert.
 */
namespace ElveNo {
    public enum AWorkerFrameType {
        WFT_None,
        WFT_Goods,
        WFT_Other,
        WFT_Forage,
        WFT_Alert,
    }
}
