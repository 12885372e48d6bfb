/*
 * Enumerates attachment anchor types; AT_Default is the only member.
 */
namespace ElveNo {
    public enum AttachAnchorType {
        AT_Default,
    }
}
