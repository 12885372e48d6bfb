// Stand-in for UnityEngine's RectTransformUtility (headless): screen-point tests against the rect's plain values.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            if (rect == null)
            {
                return false;
            }
            Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Rect r = rect.rect;
            return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
        }

        /// <summary>
        /// The camera is ignored here; Unity uses it to project the screen point onto the
        /// rectangle's plane before testing.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return RectangleContainsScreenPoint(rect, screenPoint);
        }
    }
}
