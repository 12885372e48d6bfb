using System;

namespace ElveNo
{
    /// <summary>
    /// One game rule setting chosen for a match. Settings backed by a card name the deck and card;
    /// SettingValue holds the chosen value as text (an index for choices, "True"/"False" for
    /// toggles).
    /// </summary>
    [Serializable]
    public class AGameSetting
    {
        public string CardID;
        public string DeckID;
        public string SettingID;
        public string SettingValue;

        public AGameSetting()
        {
        }

        public AGameSetting(AGameSetting copyFrom)
        {
            CardID = copyFrom.CardID;
            DeckID = copyFrom.DeckID;
            SettingID = copyFrom.SettingID;
            SettingValue = copyFrom.SettingValue;
        }
    }
}
