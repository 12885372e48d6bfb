/*
 * Dialog that lists the cities a city may be linked to and issues the link command for the one
 * clicked. OpenDialog stores the target's ACity, wires the cancel and close buttons, then builds
 * the list. Each entry carries its city's tile coordinate as a string, which the click handler
 * turns back into a tile and then a city.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{

    public class ACityLinkPickerDialog : ADialogBase
    {
        public GameObject CancelButton;
        public GameObject CloseButton;

        public GameObject TitleTextObj;

        public GameObject ListViewerPanel;
        public GameObject ListViewerEntryPrefab;

        protected List<GameObject> ListViewEntries = new List<GameObject>();

        /// <summary>
        /// Set in OpenDialog from the target; Refresh and the click handler both depend on it.
        /// </summary>
        private ACity City;

        public override bool OpenDialog(GameObject target, float visualDelay = 0)
        {
            bool ret = base.OpenDialog(target, visualDelay);

            ACity city = target.GetComponent<ACity>();
            if (city == null)
            {
                ALogger.LogWarning(string.Format("ACityLinkPickerDialog opened on {0} which is not a city!", target));
            }
            City = city;


            // Listeners are removed before adding so that reopening the dialog does not stack
            // handlers; both buttons only close the dialog.
            CancelButton.GetComponent<Button>().onClick.RemoveAllListeners();
            CancelButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnCancelButtonPressed();
            });

            CloseButton.GetComponent<Button>().onClick.RemoveAllListeners();
            CloseButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnCancelButtonPressed();
            });

            Refresh();
            return ret;
        }

        /// <summary>
        /// Destroys the previous entries and creates one per city returned by
        /// GetPossibleLinkedCities; an empty result leaves the list empty.
        /// </summary>
        public void Refresh()
        {
            List<ACity> cities = new List<ACity>();
            City.GetPossibleLinkedCities(cities);

            foreach (var iter in ListViewEntries)
            {
                Destroy(iter);
            }
            ListViewEntries.Clear();

            foreach (ACity iter in cities)
            {
                GameObject inst = CreateListEntry(iter);
                ListViewEntries.Add(inst);
            }
        }

        protected GameObject CreateListEntry(ACity forCity)
        {
            GameObject inst = Instantiate(ListViewerEntryPrefab, ListViewerPanel.transform);
            ASimpleDisplayElement se = inst.GetComponent<ASimpleDisplayElement>();

            AEntityTile tile = forCity.GetTile();
            string displayName = tile.GetEntityName();
            se.SetText(displayName);

            // The coordinate string is the entry's only link back to its city; OnListEntryClicked
            // parses it with ATileCoord.
            string entryPayload = tile.CurrentLoc.TileCoord.ToString();
            inst.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnListEntryClicked(entryPayload);
            });

            return inst;
        }

        public void OnListEntryClicked(string entryPayload)
        {
            // If the coordinate no longer maps to a tile, a warning is logged and the dialog
            // closes without issuing a command.
            ATileCoord tileCoord = new ATileCoord(entryPayload);
            AEntityTile linkTile = AMapController.Instance.GetTile(tileCoord);
            if (linkTile == null)
            {
                ALogger.LogWarning(string.Format("Could not find tile at {0}!", tileCoord));
                CloseDialog();
                return;
            }

            ACity linkCity = linkTile.GetCity(false);

            ACommandManager.Instance.CommandSetCityLink(City, linkCity);
            CloseDialog();
        }

        public void OnCancelButtonPressed()
        {
            CloseDialog();
        }
    }
} // end namespace ElveNo
