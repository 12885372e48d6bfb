using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// How the new-game settings panel is shown (buttons, custom nations, online) and the
    /// callbacks through which a lobby feeds it and hears about changes.
    /// </summary>
    public class ANewGameConfigUISettings
    {
        public bool IsOnline;
        public bool AllowCustomNations = true;
        public bool ShowStartButton;
        public bool ShowBackButton;
        public bool AutoPopulatePlayers;
        /// <summary>
        /// When set, the panel's content is moved under this object.
        /// </summary>
        public GameObject ParentForContentPanel;

        public SetPlayerInfoDelegate SetPlayerInfoCallback;
        public GetPlayerInfoDelegate GetPlayerInfoCallback;
        public SetGameSettingsDelegate SetGameSettingsCallback;
        public GetGameSettingsDelegate GetGameSettingsCallback;
        public CreateGameDelegate CreateGameCallback;
    }
}
