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
        /// <summary>
        /// The panel fills its player rows itself (the map size's most players); a lobby that
        /// feeds the rows through the callbacks turns this off.
        /// </summary>
        public bool AutoPopulatePlayers = true;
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
