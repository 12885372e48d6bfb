using System;
using System.IO;
using ElveNo.Start;
using TMPro;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Start
{
    /// <summary>
    /// The game world and in-game UI the start provides for a launch (AApplicationState.GameWorldPrefab,
    /// GameUIPrefab), instantiated as the launch does.
    /// </summary>
    public class GameWorldTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "elveno-world-" + Guid.NewGuid().ToString("N"));

        public GameWorldTests()
        {
            HeadlessEngine.Reset();
            // The in-game panels' own setup is not part of this test: faults there are logged
            HeadlessEngine.RethrowExceptions = false;
            Directory.CreateDirectory(m_Folder);
            Application.persistentDataPath = m_Folder;
            Resources.Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        }

        public void Dispose()
        {
            HeadlessEngine.Reset();
            if (Directory.Exists(m_Folder))
            {
                Directory.Delete(m_Folder, true);
            }
        }

        [Fact]
        public void GameWorldWakesWithWhatTheGameLooksUp()
        {
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrames(3);
            GameObject world = UnityEngine.Object.Instantiate(AApplicationState.Instance.GameWorldPrefab);
            UnityEngine.Object.Instantiate(AApplicationState.Instance.GameUIPrefab);
            HeadlessEngine.RunFrame();

            Assert.Same(world.GetComponent<AGame>(), AGame.Instance);
            Assert.NotNull(GameObject.Find("Locations"));
            Assert.Same(AGame.Instance.LocationsRoot, GameObject.Find("Locations"));
            Assert.NotNull(AUIManager.Instance);
            // The player template stays a prefab: instantiating the world makes no player
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<APlayer>());
            Assert.NotNull(AGame.Instance.NewPlayerPrefab.GetComponent<APlayer>());

            // A text flyoff is made from the prefab the game loads by path
            AGame.Instance.CreateTextFlyoff("+3", world);
            TextMeshPro flyoff = UnityEngine.Object.FindObjectOfType<TextMeshPro>();
            Assert.NotNull(flyoff);
            Assert.Equal("+3", flyoff.text);
        }

        [Fact]
        public void BackToTheMainMenuMakesTheMenuAgain()
        {
            AWorldBuilder.BuildMainMenu();
            HeadlessEngine.RunFrames(3);
            AMainMenuPanel firstMenu = AMainMenuPanel.Instance;
            Assert.True(AApplicationState.Instance.CreateGameWorld());
            AMainMenuPanel.PostLoadCleanUp();
            HeadlessEngine.RunFrames(2);
            Assert.True(firstMenu == null);

            AApplicationState.Instance.GoToMainMenu();
            HeadlessEngine.RunFrames(3);
            Assert.True(AGame.Instance == null);
            Assert.NotSame(firstMenu, AMainMenuPanel.Instance);
            Assert.True(AMainMenuPanel.Instance.MainMenuButtonPanel.activeSelf);
            Assert.Equal(AWorldBuilder.cMenuCanvasName, AMainMenuPanel.Instance.UICanvas.name);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<AHotseatLobbyManager>());
        }
    }
}
