/*
 * Uses xUnit to drive MainForm and Utilities under Mono, with the registry and user settings
 * redirected to a per-run temporary folder. Run registers or removes the install location, fills
 * the form, clicks Run and returns the output box text. WriteScript creates executable shell
 * scripts, which the tests use as the console program and as the viewer.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace AccoreConsoleDemo.Tests
{
    public class MainFormTests
    {
        const string AcadKey = @"Software\Autodesk\AutoCAD\R19.0\ACAD-B001:409";
        /// <summary>
        /// The Guid keeps each run's registry, settings and scripts apart from earlier runs.
        /// </summary>
        static readonly string TempPath = Path.Combine(Path.GetTempPath(), "AccoreConsoleDemo.Tests." + Guid.NewGuid());

        static MainFormTests()
        {
            // Mono's registry and the user settings go to a temporary folder, not the machine's own.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(TempPath, "registry"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TempPath, "data"));
        }

        static string Run(bool registered, bool hideConsoleWindow, string drawing, string script)
        {
            // AcadLocation points at the stubs folder four levels above the test binaries. Passing
            // false to DeleteSubKeyTree avoids an error when the key is already absent.
            if (registered)
                Registry.LocalMachine.CreateSubKey(AcadKey).SetValue("AcadLocation",
                    Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs")));
            else
                Registry.LocalMachine.DeleteSubKeyTree(AcadKey, false);
            using (MainForm form = new MainForm())
            {
                form.Show();
                // Set after Show so the change fires the handler, which saves the setting.
                form.hideConsoleCheckBox.Checked = hideConsoleWindow;
                form.drawingTextBox.Text = drawing;
                form.scriptTextBox.Text = script;
                // PerformClick runs the handler synchronously, so the output is ready when it
                // returns.
                form.runButton.PerformClick();
                return form.outputTextBox.Text;
            }
        }

        static string WriteScript(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The shebang makes the file run under sh despite its .exe name.
            File.WriteAllText(path, "#!/bin/sh\n" + text);
            // Waiting for chmod ensures the execute bit is set before the script is started.
            System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        [Fact]
        public void RunShowsTheConsoleOutputForTheDrawingAndEachCommand()
        {
            // The path contains a space, and the assertion expects it quoted in the output.
            string output = Run(true, true, "/tmp/my drawings/plan.dwg", "LINE\nZOOM E");
            Assert.Contains("\"/tmp/my drawings/plan.dwg\"", output);
            Assert.Contains("LINE", output);
            Assert.Contains("ZOOM E", output);
        }

        [Fact]
        public void RunPastTheMaximumWaitLogsTheOutputSoFar()
        {
            string console = WriteScript(Path.Combine(TempPath, "slow", "accoreconsole.exe"),
                "echo started\nexec sleep 10 2>/dev/null\n");
            // Set to true because output is captured only when the console is hidden; the cleared
            // case reports "Console output not available".
            Properties.Settings.Default.HideConsoleWindow = true;
            Assert.True(Utilities.RunAccoreconsoleApp(console, "plan.dwg", "script.scr", 1000).Join(5000));
            Assert.Equal("started" + Environment.NewLine, Utilities.GetLogText());
        }

        [Fact]
        public void RunWithoutAutoCadRegisteredSaysItIsNotFound()
        {
            Assert.Equal("Location of accoreconsole.exe not found !", Run(false, true, "plan.dwg", "LINE"));
        }

        [Fact]
        public void ClearedCheckBoxIsSavedAndLeavesTheOutputUncaptured()
        {
            Assert.StartsWith("Console output not available", Run(true, false, "plan.dwg", "LINE"));
            // Reload rereads the stored value, which shows that Save actually persisted it.
            Properties.Settings.Default.Reload();
            Assert.False(Properties.Settings.Default.HideConsoleWindow);
        }

        [Fact]
        public void OpenHandsThePathToTheShell()
        {
            string mark = Path.Combine(TempPath, "viewer.mark");
            string viewer = WriteScript(Path.Combine(TempPath, "viewer.sh"), "touch '" + mark + "'\n");
            using (MainForm form = new MainForm())
            {
                form.Show();
                form.generatedFileTextBox.Text = viewer;
                form.openButton.PerformClick();
            }
            // The viewer starts asynchronously, so this polls up to 100 × 100 ms (10 s) for the
            // mark file.
            for (int i = 0; i < 100 && !File.Exists(mark); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(mark));
        }

        [Fact]
        public void LogIsStrippedOfBackspacesAndScriptIsReplacedAsUtf16()
        {
            // The backspaces are removed rather than applied. Applying them would have erased ":"
            // and "d", but the expected text keeps "Command:".
            Utilities.LogOutput("Command:\x08\x08 LINE");
            Assert.Equal("Command: LINE", Utilities.GetLogText());

            string script = Path.Combine(TempPath, "new folder", "script.scr");
            // Writing a longer script and then a shorter one, then matching exact bytes, shows the
            // file is fully replaced as UTF-16 little-endian with an FF FE mark. The "new folder"
            // part shows a missing directory is created.
            Utilities.CreateScriptFile(script, "a longer first script");
            Utilities.CreateScriptFile(script, "LINE");
            Assert.Equal(new byte[] { 0xFF, 0xFE, (byte)'L', 0, (byte)'I', 0, (byte)'N', 0, (byte)'E', 0 },
                File.ReadAllBytes(script));
        }
    }
}
