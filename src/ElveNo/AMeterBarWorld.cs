using UnityEngine;
using DG.Tweening;
using TMPro;


namespace ElveNo {
    /// <summary>
    /// World-space bar drawn by moving and scaling a mask on x instead of resizing the image.
    /// </summary>
    public class AMeterBarWorld : MonoBehaviour {
        public GameObject BarImage;
        public GameObject BarMask;
        public float TweenDuration = 0.5f;
        public Vector2 BarMaskRange = new Vector2(0, 1);

        /// <summary>
        /// -1 is never a valid fill, so the first update always applies.
        /// </summary>
        protected float LastFrac = -1;
        #pragma warning disable CS0649
        protected Tweener LastTween;
        #pragma warning restore CS0649

        //optional cleanup function to terminate any animations on a bar that is being destroyed
        public void Cleanup() {
            //stop existing tweens, will leave dangling markers but at least will stop some
            //stuff from being run after the bar is destroyed.
            if (LastTween != null) {
                // Completing rather than killing jumps the mask to its target so nothing runs
                // later.
                LastTween.Complete();
                LastTween = null;
            }
        }

        public void UpdateBar(float frac, bool forceImmediate) {
            // An exact float match skips the work, including starting a new tween.
            if (frac == LastFrac) {
                return; //don't spam a bunch of updates with same val
            }
            //This seems to happen after template instances get cleared (when switching
            //realms), but the effect is still then run? whatever...
            if (gameObject == null) {
                return;
            }
            LastFrac = frac;

            // Mask x runs from -1 at frac 0 to 0 at frac 1; e.g. frac 0.25 gives -0.75 and scale
            // 0.25.
            float b = Mathf.Lerp(-1, 0, frac);
            if (TweenDuration > 0 && !forceImmediate) {
                //kill existing
                if (LastTween != null) {
                    // Complete the old tween so the mask starts from its last target.
                    LastTween.Complete();
                    LastTween = null;
                }

                //animate mask + squish local pos to stretch
                LastTween = BarMask.transform.DOLocalMoveX(b, TweenDuration);
                LastTween.OnComplete(() => {
                    //clear out references when tween completes?
                    LastTween = null;
                });
            } else {
                Vector3 newPos = BarMask.transform.localPosition;
                newPos.x = b;
                BarMask.transform.localPosition = newPos;
            }

            //squish or stretch by changing x scale by same amount
            Vector3 newScale = BarMask.transform.localScale;
            // Scale is set at once even when position tweens, so the width changes before the
            // slide ends.
            newScale.x = 1f + b;
            BarMask.transform.localScale = newScale;
        }

        /// <summary>
        /// Quietly does nothing without a BarImage or SpriteRenderer.
        /// </summary>
        public void SetColor(Color useColor) {
            if (BarImage == null) {
                return;
            }
            SpriteRenderer sr = BarImage.GetComponent<SpriteRenderer>();
            if (sr == null) {
                return;
            }
            sr.color = useColor;
        }

    }
}
