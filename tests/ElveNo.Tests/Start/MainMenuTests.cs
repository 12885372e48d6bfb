/*
 * Drives the game's main menu in a headless engine: each test builds the menu the way the start
 * does, runs frames, and then inspects or clicks its buttons and dialogs. The constructor points
 * persistent data at a fresh temporary folder and loads resources from the test's base directory.
 * Saves and options a test writes are therefore seen by its menu and never shared with another
 * test. Dispose resets the static engine and quit state and deletes the folder. Click refuses
 * buttons a player couldn't press and runs one frame, so the assertions see what the click
 * changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ElveNo.Start;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ElveNo.Tests.Start
{
    /// <summary>
    /// The main menu built as the start builds it (AWorldBuilder.BuildMainMenu), driven through its buttons.
    /// </summary>
    public class MainMenuTests : IDisposable
    {
        /// <summary>
        /// xUnit constructs the class once per test, so a new GUID here gives every test its own
        /// folder.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "elveno-menu-" + Guid.NewGuid().ToString("N"));

        public MainMenuTests()
        {
            // Engine and Application state is static, so it is reset here and again in Dispose; no
            // test sees another test's objects or quit request.
            HeadlessEngine.Reset();
            // The menu's path must run without a fault: any exception fails the test
            HeadlessEngine.RethrowExceptions = true;
            Directory.CreateDirectory(m_Folder);
            Application.persistentDataPath = m_Folder;
            Application.quitRequested = false;
            // Menu assets and string tables are read from the Resources folder under the test
            // assembly's base directory.
            Resources.Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        }

        public void Dispose()
        {
            HeadlessEngine.RethrowExceptions = false;
            HeadlessEngine.Reset();
            Application.quitRequested = false;
            if (Directory.Exists(m_Folder))
            {
                Directory.Delete(m_Folder, true);
            }
        }

        private static AMainMenuPanel StartMenu()
        {
            AWorldBuilder.BuildMainMenu();
            // Five frames let the built objects run their startup work before the panel singleton
            // is read.
            HeadlessEngine.RunFrames(5);
            return AMainMenuPanel.Instance;
        }

        private static string Label(Button button)
        {
            return button.GetComponentInChildren<TMP_Text>().text;
        }

        private static void Click(Button button)
        {
            // This mirrors what a player can do: a hidden or disabled button fails the test here
            // instead of having its handler fired anyway.
            Assert.True(button.gameObject.activeInHierarchy && button.interactable, button.name + " can't be clicked");
            button.onClick.Invoke();
            HeadlessEngine.RunFrame();
        }

        [Fact]
        public void MenuComesUpWithItsButtonsAndTexts()
        {
            AMainMenuPanel menu = StartMenu();
            Assert.NotNull(menu);
            Assert.True(menu.MainMenuButtonPanel.activeSelf);
            Assert.True(menu.TitleLogo.activeSelf);
            Assert.Equal("New Game", Label(menu.NewGameButton));
            Assert.Equal("Settings", Label(menu.SettingsButton));
            Assert.Equal("Credits", Label(menu.CreditsButton));
            Assert.Equal("Quit", Label(menu.QuitButton));
            Assert.False(menu.AchievementsButton.gameObject.activeSelf);
            Assert.False(menu.InfopediaButton.gameObject.activeSelf);
            Assert.False(menu.NewGameOptions.activeSelf);
            // No publisher login: the hotseat lobby can't be opened
            Assert.False(menu.HotseatLobbyButton.interactable);
            // The message dialog's placeholder comes from the string table
            Assert.Equal("Enter text", menu.transform.parent.Find("MessageDialogPanel/MessagePanel/TextEntryInputField/Text Area/Placeholder").GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void ContinueAndLoadAreShownButDisabledWithoutASave()
        {
            AMainMenuPanel menu = StartMenu();
            Assert.True(menu.ContinueButton.gameObject.activeSelf);
            Assert.True(menu.LoadButton.gameObject.activeSelf);
            // The fresh persistent folder holds no save, so both buttons stay visible but can't be
            // pressed.
            Assert.False(menu.ContinueButton.interactable);
            Assert.False(menu.LoadButton.interactable);
        }

        [Fact]
        public void ContinueAndLoadAreEnabledWhenASaveExists()
        {
            string saves = Path.Combine(m_Folder, "Saves");
            Directory.CreateDirectory(saves);
            // Only the save-info file beside the save's name is written, with no save data, and
            // that alone must be enough for the menu to enable Continue and Load.
            ASaveGameInfo info = new ASaveGameInfo();
            info.Filename = Path.Combine(saves, "SAVE00001.save");
            info.Timestamp = new DateTime(2026, 1, 2, 3, 4, 5);
            info.SaveFormat = 18;
            using (StreamWriter writer = new StreamWriter(info.Filename + ASaveGameHelper.cSaveInfoExtension))
            {
                new XmlSerializer(typeof(ASaveGameInfo)).Serialize(writer, info);
            }

            AMainMenuPanel menu = StartMenu();
            Assert.True(menu.ContinueButton.interactable);
            Assert.True(menu.LoadButton.interactable);
        }

        [Fact]
        public void CreditsOpenAndCloseBackToTheMenu()
        {
            AMainMenuPanel menu = StartMenu();
            Click(menu.CreditsButton);
            Assert.True(menu.CreditsDialog.activeSelf);
            Assert.True(menu.CreditsDialog.GetComponent<ACreditsDialog>().IsDialogOpen());
            Assert.Equal("Credits", menu.CreditsDialog.transform.Find("Title").GetComponent<TMP_Text>().text);

            // BackButton is found by name directly under the dialog. Closing must both hide the
            // dialog and leave the button panel showing.
            Click(menu.CreditsDialog.transform.Find("BackButton").GetComponent<Button>());
            Assert.False(menu.CreditsDialog.activeSelf);
            Assert.True(menu.MainMenuButtonPanel.activeSelf);
        }

        [Fact]
        public void EscapeClosesTheCredits()
        {
            AMainMenuPanel menu = StartMenu();
            Click(menu.CreditsButton);
            // The key press takes effect in the frame that follows. Afterwards the input handler
            // must list no open dialog, not just a hidden one.
            Input.PressKey(KeyCode.Escape);
            HeadlessEngine.RunFrame();
            Assert.False(menu.CreditsDialog.activeSelf);
            Assert.Empty(AInputHandlerSimple.Instance.OpenDialogs);
        }

        [Fact]
        public void SettingsOpensTheOptionsDialog()
        {
            AMainMenuPanel menu = StartMenu();
            Assert.NotNull(menu.OptionsDialog);
            // The dialog is made once under the menu canvas, however often the menu is set up
            Assert.Single(menu.UICanvas.GetComponentsInChildren<AOptionsDialog>(true));
            Click(menu.SettingsButton);
            Assert.True(menu.OptionsDialog.activeSelf);
            Assert.True(AOptionsDialog.Instance.IsDialogOpen());
            Assert.True(AOptionsDialog.Instance.IsMainMenu);
        }

        [Fact]
        public void ADropdownOptionStartsAtTheChoiceItsDefaultNames()
        {
            AMainMenuPanel menu = StartMenu();
            Click(menu.SettingsButton);
            // Find returns the first DropdownRow(Clone) under the Video tab, which here is the
            // resolution row; its selected index must name the 1920x1080 default.
            TMP_Dropdown resolution = menu.OptionsDialog.transform.Find("TabContent/Video/Content/DropdownRow(Clone)").GetComponentInChildren<TMP_Dropdown>();
            Assert.Equal("1920x1080", resolution.options[resolution.value].text);
        }

        [Fact]
        public void MessageDialogShowsItsTextAndClosesOnItsButton()
        {
            AMainMenuPanel menu = StartMenu();
            // -1 is no button index, so the later check for 0 proves the callback ran with the
            // first button's index.
            int pressed = -1;
            AUIHelpers.OpenMessageDialog("Hello there", (int button) => { pressed = button; });
            HeadlessEngine.RunFrame();
            AMessageDialog dialog = AMessageDialog.Instance;
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal("Hello there", dialog.MessageTextArea.GetComponent<TMP_Text>().text);
            // The first child of the button panel is the OK button, and its label sits at
            // panel/label inside it.
            Transform okButton = dialog.MessageButtonPanel.transform.GetChild(0);
            Assert.Equal("OK", okButton.Find("panel/label").GetComponent<TMP_Text>().text);

            Click(okButton.GetComponent<Button>());
            Assert.Equal(0, pressed);
            Assert.False(dialog.gameObject.activeSelf);
        }

        [Fact]
        public void NewGameShowsItsOptions()
        {
            AMainMenuPanel menu = StartMenu();
            Click(menu.NewGameButton);
            Assert.True(menu.NewGameOptions.activeSelf);
            Assert.Equal("Quick Start", Label(menu.QuickstartButton));
            Assert.Equal("Custom Game", Label(menu.CustomGameButton));
        }

        [Fact]
        public void QuitButtonAsksTheApplicationToQuit()
        {
            AMainMenuPanel menu = StartMenu();
            Click(menu.QuitButton);
            // Quit only sets the static request flag with exit code 0, so the test process goes
            // on; the flag is cleared in the constructor and in Dispose.
            Assert.True(Application.quitRequested);
            Assert.Equal(0, Application.quitExitCode);
        }

        [Fact]
        public void DataTheMenuRestsOnIsLoaded()
        {
            StartMenu();
            // Achievement info is read in Awake; option values come from the options file
            Assert.NotNull(AAchievementManager.Instance.GetInfo("ACH_AGE_2"));
            // Medium must be the default map size and the size list must not be empty, which shows
            // the biome data was read.
            Assert.Equal("Medium", ABiomeManager.Instance.GetDefaultMapSizeInfo().SizeID);
            Assert.NotEmpty(ABiomeManager.Instance.GetAllMapSizeIDs());
            Assert.False(AContentManager.AutoOwnAllContentIDs);
        }

        [Fact]
        public void SavedOptionValuesAreReadAtStart()
        {
            AOptionsValuesWrapper wrapper = new AOptionsValuesWrapper();
            // The options file is written before the menu starts, so the value 30 has to be picked
            // up during startup.
            wrapper.OptionsValues = new List<AOptionsValueEntry> { new AOptionsValueEntry { Key = AOptionsManager.cOptionMusicVolume, Value = "30" } };
            using (StreamWriter writer = new StreamWriter(AOptionsManager.GetOptionsFilePath()))
            {
                new XmlSerializer(typeof(AOptionsValuesWrapper)).Serialize(writer, wrapper);
            }
            try
            {
                StartMenu();
                Assert.Equal(30f, AOptionsManager.Instance.GetValue(AOptionsManager.cOptionMusicVolume));
                // A changed option reaches the music as a 0-1 volume
                AOptionsManager.Instance.SetValue(AOptionsManager.cOptionMusicVolume, "50");
                Assert.Equal(0.5f, AMusicManager.Instance.BaseVolume);
            }
            finally
            {
                // Puts the music volume back to 80 on the manager even if an assert failed, so the
                // 50 set above doesn't carry over.
                AOptionsManager.Instance.SetValue(AOptionsManager.cOptionMusicVolume, "80", false);
            }
        }
    }
}
