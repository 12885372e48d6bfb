/*
 * Caches a RectTransform's width and height. UpdateDimensions refreshes the copy and clears the
 * dirty flag until something sets it again.
 */
using ElveNo;
using UnityEngine;

namespace ElveNo
{
public class AOverlayRect
{
  public bool DoesRectNeedUpdate = true;
  public Vector2 RectDimensions = Vector2.zero;

  public void UpdateDimensions(RectTransform rectTransform)
  {
    Rect theRect = rectTransform.rect;
    RectDimensions.x = theRect.width;
    RectDimensions.y = theRect.height;

    DoesRectNeedUpdate = false;
  }
}

}
