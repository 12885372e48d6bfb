// Stand-in for UnityEngine's RectTransform (headless): layout rectangle values kept as plain data, no layout pass.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        public Vector2 anchoredPosition { get; set; }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 offsetMin
        {
            get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = new Vector2(max.x - value.x, max.y - value.y);
                anchoredPosition = new Vector2(value.x + sizeDelta.x * pivot.x, value.y + sizeDelta.y * pivot.y);
            }
        }

        public Vector2 offsetMax
        {
            get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y)); }
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = new Vector2(value.x - min.x, value.y - min.y);
                anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y);
            }
        }

        /// <summary>The rectangle in local space; with no layout pass its size is sizeDelta.</summary>
        public Rect rect
        {
            get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); }
        }

        /// <summary>
        /// With no anchors in this stub, the size goes straight into sizeDelta; Unity subtracts the
        /// parent's size times the anchor span first, so the two agree only when the anchors on
        /// that axis coincide.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
        }
    }
}
