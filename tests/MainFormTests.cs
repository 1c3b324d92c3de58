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
        static readonly string TempPath = Path.Combine(Path.GetTempPath(), "AccoreConsoleDemo.Tests." + Guid.NewGuid());

        static MainFormTests()
        {
            // Mono's registry and the user settings go to a temporary folder, not the machine's own.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(TempPath, "registry"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(TempPath, "data"));
        }

        static string Run(bool registered, bool hideConsoleWindow, string drawing, string script)
        {
            if (registered)
                Registry.LocalMachine.CreateSubKey(AcadKey).SetValue("AcadLocation",
                    Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs")));
            else
                Registry.LocalMachine.DeleteSubKeyTree(AcadKey, false);
            using (MainForm form = new MainForm())
            {
                form.Show();
                form.hideConsoleCheckBox.Checked = hideConsoleWindow;
                form.drawingTextBox.Text = drawing;
                form.scriptTextBox.Text = script;
                form.runButton.PerformClick();
                return form.outputTextBox.Text;
            }
        }

        [Fact]
        public void RunShowsTheConsoleOutputForTheDrawingAndEachCommand()
        {
            string output = Run(true, true, "/tmp/my drawings/plan.dwg", "LINE\nZOOM E");
            Assert.Contains("\"/tmp/my drawings/plan.dwg\"", output);
            Assert.Contains("LINE", output);
            Assert.Contains("ZOOM E", output);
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
            Properties.Settings.Default.Reload();
            Assert.False(Properties.Settings.Default.HideConsoleWindow);
        }

        [Fact]
        public void OpenHandsThePathToTheShell()
        {
            string viewer = Path.Combine(TempPath, "viewer.sh"), mark = viewer + ".mark";
            Directory.CreateDirectory(TempPath);
            File.WriteAllText(viewer, "#!/bin/sh\ntouch '" + mark + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + viewer + "\"").WaitForExit();
            using (MainForm form = new MainForm())
            {
                form.Show();
                form.generatedFileTextBox.Text = viewer;
                form.openButton.PerformClick();
            }
            for (int i = 0; i < 100 && !File.Exists(mark); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(mark));
        }

        [Fact]
        public void LogIsStrippedOfBackspacesAndScriptIsReplacedAsUtf16()
        {
            Utilities.LogOutput("Command:\x08\x08 LINE");
            Assert.Equal("Command: LINE", Utilities.GetLogText());

            string script = Path.Combine(TempPath, "new folder", "script.scr");
            Utilities.CreateScriptFile(script, "a longer first script");
            Utilities.CreateScriptFile(script, "LINE");
            Assert.Equal(new byte[] { 0xFF, 0xFE, (byte)'L', 0, (byte)'I', 0, (byte)'N', 0, (byte)'E', 0 },
                File.ReadAllBytes(script));
        }
    }
}
