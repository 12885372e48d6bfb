/*
 * Draws a screen-space bar that tracks a world position. DoSetup sizes it once, with width capped
 * at WidthCap. UpdateBar sets the inner image's width to a fraction of that size and moves the bar
 * to the game camera's screen point for the position minus BarOffset. CheckIsVisible asks the game
 * at most once per VisibilityCheckInterval whether to show the bar and toggles the object to
 * match.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;


namespace ElveNo {
    public class AMeterBar : MonoBehaviour {
        public float WidthCap = 50;
        public Vector3 BarOffset;
        public float VisibilityCheckInterval = 0.5f;

        protected GameObject BarImage;
        protected float MaxWidth;
        protected float MaxHeight;

        protected float NextVisibleCheckTime = 0;

        /// <summary>
        /// DoSetup must run first, because it finds BarImage; e.g. frac 0.5 with width capped at 50
        /// gives a 25-wide image.
        /// </summary>
        public void UpdateBar(float frac, Vector3 worldPos) {
            float w = frac * MaxWidth;
            float h = MaxHeight;

            BarImage.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);
            //set pos
            Vector3 newPos = AInputHandler.Instance.GameCamera.WorldToScreenPoint(worldPos - BarOffset);
            transform.position = newPos;
        }

        public void DoSetup(float w, float h) {
            BarImage = transform.Find("BarImage").gameObject;
            if (w > WidthCap) {
                w = WidthCap;
            }
            MaxWidth = w;
            MaxHeight = h;

            //setup image
            GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);
        }

        public bool CheckIsVisible() {
            if (Time.fixedTime < NextVisibleCheckTime) {
                // Between checks the cached active state is returned.
                return gameObject.activeSelf;
            }

            NextVisibleCheckTime = Time.fixedTime + VisibilityCheckInterval;
            if (!AGame.Instance.CheckIsVisible(gameObject)) {
                gameObject.SetActive(false);
                return false;
            }
            gameObject.SetActive(true);
            return true;
        }

    }
}
