/*
 * A debug dialog that prints a deck's cards as text, in the view chosen by a dropdown. SetDeck can
 * be called before any instance exists: the deck is kept in TempInitDeck, and SafeSetup applies it
 * once the panel sets itself up. SafeSetup wires the close, shuffle, refresh and dropdown controls
 * and hides the panel. RefreshDisplay calls SafeSetup itself, so it works even before Start has
 * run.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class ADebugDeckPanel : ADialogBase
    {
        public static ADebugDeckPanel Instance;
        /// <summary>
        /// Holds a deck passed to SetDeck while Instance is null. SafeSetup consumes it and clears
        /// it.
        /// </summary>
        public static ADeck TempInitDeck;

        protected DebugDeckPanelShowType ShowType;
        protected ADeck Deck;

        protected  GameObject TextArea;

        public virtual void Awake()
        {
            Instance = this;
        }

        public override void Start()
        {
            base.Start();

            SafeSetup();
        }

        /// <summary>
        /// TextArea is assigned only near the end of setup, so once it is set the listeners are not
        /// added again.
        /// </summary>
        protected void SafeSetup()
        {
            if(TextArea != null)
            {
                return;
            }
            GameObject closeButtonObj = transform.Find("CloseButton").gameObject;
            Button btn = closeButtonObj.GetComponent<Button>();
            btn.onClick.AddListener(delegate ()
            {
                CloseDialog();
            });

            GameObject shuffleButtonObj = transform.Find("ShuffleButton").gameObject;
            Button sfbtn = shuffleButtonObj.GetComponent<Button>();
            sfbtn.onClick.AddListener(delegate ()
            {
                // Shuffle resets the deck's shuffle and redraws immediately, so the current view
                // reflects the new order.
                Deck.ResetShuffle();
                RefreshDisplay();
            });

            GameObject refreshButtonObj = transform.Find("RefreshButton").gameObject;
            Button refBtn = refreshButtonObj.GetComponent<Button>();
            refBtn.onClick.AddListener(delegate ()
            {
                RefreshDisplay();
            });

            GameObject dropdownObj = transform.Find("ShowTypeDropdown").gameObject;
            Dropdown ddown = dropdownObj.GetComponent<Dropdown>();
            ddown.onValueChanged.AddListener(delegate (int val)
            {
                ShowTypeDropdownChange(val);
            });

            TextArea = transform.Find("TextArea").gameObject;

            gameObject.SetActive(false);

            // The parked deck is applied and then cleared so it is not applied again.
            if (TempInitDeck != null)
            {
                SetDeckInternal(TempInitDeck);
                TempInitDeck = null;
            }
        }

        public void SetDeckInternal(ADeck d)
        {
            Deck = d;
            RefreshDisplay();
        }

        public void SetShowType(DebugDeckPanelShowType showType)
        {
            ShowType = showType;
            RefreshDisplay();
        }

        public void RefreshDisplay()
        {
            SafeSetup();

            StringBuilder sb = new StringBuilder();

            Text txt = TextArea.GetComponent<Text>();

            if (Deck == null)
            {
                sb.AppendLine("No Deck Set");
            }
            else
            {

                sb.AppendFormat("Mode: {0}\r\n", ShowType.ToString());

                List<ACard> list = null;

                // A ShowType matching none of the three views, or a deck list that is null, prints
                // "EMPTY".
                if (ShowType == DebugDeckPanelShowType.DDPST_Current)
                {
                    list = Deck.Current;
                }
                else if (ShowType == DebugDeckPanelShowType.DDPST_History)
                {
                    list = Deck.History;
                }
                else if (ShowType == DebugDeckPanelShowType.DDPST_Definition)
                {
                    list = Deck.Definition;
                }

                if (list == null)
                {
                    sb.AppendFormat("EMPTY\r\n");
                }
                else
                {
                    if (ShowType == DebugDeckPanelShowType.DDPST_Definition)
                    {
                        // In the definition view, the number printed first is ACard.GetTotalCount
                        // of the list, and the number of list entries follows in parentheses.
                        sb.AppendFormat("Count: {1} ({0})\r\n", list.Count, ACard.GetTotalCount(list));
                    }
                    else
                    {
                        sb.AppendFormat("Count: {0}\r\n", list.Count);
                    }

                    foreach (ACard card in list)
                    {
                        GenerateCardDisplay(sb, card);
                    }
                }

            }
            txt.text = sb.ToString();
        }

        protected void GenerateCardDisplay(StringBuilder sb, ACard displayCard)
        {
            if (ShowType == DebugDeckPanelShowType.DDPST_Definition)
            {
                int count = displayCard.Count;
                // A count of -1 is shown as 1, so a layer-2 card with count -1 prints as "L2 <id>
                // - x1".
                if (count == -1)
                {
                    count = 1;
                }

                sb.AppendFormat("L{2} {0} - x{1}\r\n", displayCard.ID, count, displayCard.Layer);
            }
            else
            {
                sb.AppendFormat("L{1} {0}\r\n", displayCard.ID, displayCard.Layer);
            }
        }

        protected void ShowTypeDropdownChange(int val)
        {
            // The dropdown index is cast directly to the enum, so the option order must match the
            // enum's values.
            DebugDeckPanelShowType typeSel = (DebugDeckPanelShowType)val;
            SetShowType(typeSel);
        }

        public static void SetDeck(ADeck d)
        {
            // With no instance yet, the deck is parked and applied during that instance's
            // SafeSetup.
            if(Instance == null)
            {
                TempInitDeck = d;
                return;
            }

            Instance.SetDeckInternal(d);
        }
    }
}
