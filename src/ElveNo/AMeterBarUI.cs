/*
 * Shows a UI fill bar whose image is resized to a fraction of a stored full size, along its width
 * or, when Horizontal is false, its height. DoSetup records that full size, either passed in or
 * read from the image's current sizeDelta, and snaps to the starting fraction. Later UpdateBar
 * calls animate the change with a DOTween size tween, unless TweenDuration is zero or an immediate
 * update is forced.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using TMPro;


namespace ElveNo {
    public class AMeterBarUI : MonoBehaviour {
        public GameObject BarImage;
        public float TweenDuration = 0.5f;
        public bool Horizontal = true;


        protected float MaxWidth;
        protected float MaxHeight;

        #pragma warning disable CS0649
        protected Tweener LastTween;
        #pragma warning restore CS0649

        public void UpdateBar(float frac, bool forceImmediate) {
            float w = 0;
            float h = 0;

            if (Horizontal) {
                w = frac * MaxWidth;
                h = MaxHeight;
            } else {
                //vertical bar
                w = MaxWidth;
                h = frac * MaxHeight;
            }
            if (TweenDuration > 0 && !forceImmediate) {
                //kill existing
                if (LastTween != null) {
                    // A tween still running is completed first, jumping the image to its target,
                    // so the new tween starts from that end size instead of midway.
                    if (LastTween.IsInitialized() && !LastTween.IsComplete()) {
                        LastTween.Complete();
                    }
                    LastTween = null;
                }

                //animate bar size
                LastTween = BarImage.GetComponent<RectTransform>().
                    DOSizeDelta(new Vector2(w, h), TweenDuration);
                LastTween.OnComplete(() => {
                    //clear out references when tween completes?
                    LastTween = null;
                });

            } else {
                BarImage.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);
            }
        }

        public void DoSetup(float initFrac) {
            Vector2 initSizeDelta = BarImage.GetComponent<RectTransform>().sizeDelta;
            DoSetup(initSizeDelta.x, initSizeDelta.y, initFrac);
        }

        public void DoSetup(float w, float h, float initFrac) {

            BarImage = transform.Find("BarImage").gameObject;

            MaxWidth = w;
            MaxHeight = h;

            UpdateBar(initFrac, true);
        }
    }
}
