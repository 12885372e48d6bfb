/*
 * Callback signature that receives a bool reporting the new hover state.
 */
#region


#endregion

namespace ElveNo
{
    public delegate void HoverStateDelegate(bool isHovered);
}
