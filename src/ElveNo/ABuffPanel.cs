/*
 * Shows the buffs returned by a game-data component as icons, each instantiated from a prefab
 * under a container panel. SetData stores the data source and refreshes at once, and Refresh must
 * not run before that. Each refresh destroys all earlier icons and rebuilds the set, so the
 * tracked list holds only what is currently shown. SetFilterKeys replaces the prefix filter but
 * does not refresh, so Refresh must be called afterwards for new keys to take effect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class ABuffPanel : MonoBehaviour
    {
        public GameObject BuffDisplayPrefab;
        public GameObject ContainerPanel;

        private AGameData DataComponent;
        private List<GameObject> BuffDisplayObjects = new List<GameObject>();
        private List<string> FilterKeys = new List<string>();

        public void SetData(AGameData dataComp)
        {
            DataComponent = dataComp;
            Refresh();
        }

        private void ClearBuffs()
        {
            foreach (var obj in BuffDisplayObjects)
            {
                Destroy(obj);
            }
            BuffDisplayObjects.Clear();
        }

        public void Refresh()
        {
            ClearBuffs();
            foreach (var buff in DataComponent.GetAllBuffs())
            {
                bool shouldShow = true;
                // A buff is hidden when its ID starts with any filter key; with no keys every buff
                // is shown.
                foreach(var key in FilterKeys) {
                    if (buff.ID.StartsWith(key)) {
                        shouldShow = false;
                        break;
                    }
                }

                if (shouldShow) {
                    var buffDisplayObj = CreateBuffDisplay(buff);
                    BuffDisplayObjects.Add(buffDisplayObj);
                }
            }
        }

        private GameObject CreateBuffDisplay(ABuff b)
        {
            var newObject = Instantiate(BuffDisplayPrefab, ContainerPanel.transform);
            if (!string.IsNullOrEmpty(b.IconName))
            {
                var image = newObject.GetComponent<Image>();
                var sprite = AGame.LoadIcon(b.IconName);
                image.sprite = sprite;
            }
            // The prefab needs a child named DurationText.
            var durationTextObj = newObject.transform.Find("DurationText").gameObject;
            // An ExpirationTurn of zero or less hides the counter.
            if (b.ExpirationTurn > 0)
            {
                durationTextObj.SetActive(true);
                // Remaining turns are ExpirationTurn minus the current turn: a buff expiring on
                // turn 12, seen on turn 9, shows 3.
                durationTextObj.GetComponent<Text>().text = (b.ExpirationTurn - AGame.Instance.TurnCount).ToString();
            }
            else
            {
                durationTextObj.SetActive(false);
            }

            newObject.GetComponent<ATooltip>().RawText = b.GetTooltipText();
            return newObject;
        }

        public void SetFilterKeys(string s) {
            FilterKeys.Clear();
            FilterKeys.Add(s);
        }

        public void SetFilterKeys(List<string> s) {
            FilterKeys.Clear();
            FilterKeys.AddRange(s);
        }



    }
}
