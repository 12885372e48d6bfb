/*
 * Runs the start program's Run entry point the way the host does, feeding it a script of typed
 * lines through a StringReader and collecting everything it prints in a StringWriter. Each test
 * then checks the exit code and the printed text. Every test instance gets its own temporary
 * folder, which is passed as the persistent data path argument and deleted in Dispose. xUnit
 * builds a new instance for each test and disposes it afterwards, so no two tests share saved
 * data. The scripts cover the wait, show, click, key and quit commands and the error lines that
 * bad input produces.
 */
using System;
using System.IO;
using Xunit;

namespace ElveNo.Tests.Start
{
    /// <summary>
    /// The start program as the host runs it: typed lines in, replies out, the exit code.
    /// </summary>
    public class StartProgramTests : IDisposable
    {
        /// <summary>
        /// The GUID in N format is 32 hex digits without dashes, so each instance's folder name is
        /// unique.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "elveno-start-" + Guid.NewGuid().ToString("N"));

        public StartProgramTests()
        {
            // This runs before every test, because xUnit constructs the class once per test, so
            // each Run starts with RethrowExceptions off whatever an earlier test left.
            UnityEngine.HeadlessEngine.RethrowExceptions = false;
        }

        private int Run(string input, StringWriter output)
        {
            return ElveNo.Start.Program.Run(new[] { "-persistentdatapath", m_Folder }, new StringReader(input), output);
        }

        public void Dispose()
        {
            if (Directory.Exists(m_Folder))
            {
                // The recursive delete removes whatever the run saved; it is skipped when the
                // program never created the folder.
                Directory.Delete(m_Folder, true);
            }
        }

        [Fact]
        public void StartRunsFramesAndQuits()
        {
            var output = new StringWriter();
            Assert.Equal(0, Run("wait 3\nquit\n", output));
        }

        [Fact]
        public void ShowPrintsTheMenuTextsAndStates()
        {
            var output = new StringWriter();
            Assert.Equal(0, Run("wait 5\nshow MainMenuCanvas/MainMenuPanel/MainMenuButtonPanel\nquit\n", output));
            string text = output.ToString();
            Assert.Contains("NewGameButton", text);
            Assert.Contains("\"New Game\"", text);
            Assert.Contains("ContinueButton (disabled)", text);
            Assert.Contains("\"Credits\"", text);
        }

        [Fact]
        public void QuitButtonEndsTheProgramAndStopsReadingInput()
        {
            var output = new StringWriter();
            // There is no quit line here, so the run ends only because the button click stops the
            // reading; the trailing show must therefore print nothing.
            int exitCode = Run("wait 5\nclick MainMenuCanvas/MainMenuPanel/MainMenuButtonPanel/QuitButton\nshow MainMenuCanvas\n", output);
            Assert.Equal(0, exitCode);
            Assert.Contains("the game quit", output.ToString());
            Assert.DoesNotContain("MainMenuPanel", output.ToString());
            // The click ends the run, yet Application.quitRequested is left false.
            Assert.False(UnityEngine.Application.quitRequested);
        }

        [Fact]
        public void AltF4QuitsFromTheMenu()
        {
            var output = new StringWriter();
            Assert.Equal(0, Run("wait 5\nkey F4\nshow MainMenuCanvas/CreditsDialog\nkey LeftAlt+F4\nshow MainMenuCanvas\n", output));
            string text = output.ToString();
            // F4 alone does nothing; with Alt held the game quits and reads no more lines
            Assert.Contains("CreditsDialog (inactive)", text);
            Assert.Contains("the game quit", text);
            Assert.DoesNotContain("MainMenuPanel", text);
        }

        [Fact]
        public void BadLinesAreReportedAndTheRunGoesOn()
        {
            var output = new StringWriter();
            // Each bad line prints one message and the lines after it still run: the CreditsDialog
            // show appears in the output and the exit code stays 0.
            Assert.Equal(0, Run("wait x\nclick Nowhere/Button\nfly\nshow MainMenuCanvas/CreditsDialog\nquit\n", output));
            string text = output.ToString();
            Assert.Contains("bad command: wait x", text);
            Assert.Contains("no such object: Nowhere/Button", text);
            Assert.Contains("unknown command: fly", text);
            Assert.Contains("CreditsDialog (inactive)", text);
        }

        [Fact]
        public void PersistentDataPathComesFromTheCommandLine()
        {
            var output = new StringWriter();
            Run("quit\n", output);
            // The folder argument is compared in its full-path form, which is the form
            // persistentDataPath reports.
            Assert.Equal(Path.GetFullPath(m_Folder), UnityEngine.Application.persistentDataPath);
        }
    }
}
