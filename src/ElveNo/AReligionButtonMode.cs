/*
 * Selects whether the religion overlay shows shadings or arrows.
 */
namespace ElveNo
{
    public enum AReligionButtonMode
    {
        RBM_ShowShadings,
        RBM_ShowArrows
    }
}
