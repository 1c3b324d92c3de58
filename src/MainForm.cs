/*
 * Builds a fixed-layout window where the user enters a drawing path and script commands, then runs
 * the console program on them and shows what it logged. Run writes the script to script.scr under
 * Utilities.AppPath and starts accoreconsole.exe from the install folder with a 60000 ms limit. It
 * then blocks on the returned thread's Join before reading the log, so the output box gets the
 * complete text. The hide-console checkbox is loaded from and saved to the user settings. Open
 * passes the generated-file path to the default viewer.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AccoreConsoleDemo
{
    class MainForm : Form
    {
        /// <summary>
        /// Internal so the tests can fill these controls and click the buttons directly.
        /// </summary>
        internal TextBox drawingTextBox = new TextBox();
        internal TextBox scriptTextBox = new TextBox();
        internal CheckBox hideConsoleCheckBox = new CheckBox();
        internal Button runButton = new Button();
        internal TextBox outputTextBox = new TextBox();
        internal TextBox generatedFileTextBox = new TextBox();
        internal Button openButton = new Button();

        public MainForm()
        {
            Text = "AccoreConsole Demo";
            ClientSize = new Size(600, 500);

            drawingTextBox.Bounds = new Rectangle(10, 28, 580, 23);
            scriptTextBox.Bounds = new Rectangle(10, 76, 580, 100);
            scriptTextBox.Multiline = true;
            scriptTextBox.ScrollBars = ScrollBars.Vertical;

            hideConsoleCheckBox.Bounds = new Rectangle(10, 184, 300, 23);
            hideConsoleCheckBox.Text = "Hide Console Window";
            // The saved value is applied before the handler is attached, so loading the form does
            // not trigger a save.
            hideConsoleCheckBox.Checked = Properties.Settings.Default.HideConsoleWindow;
            hideConsoleCheckBox.CheckedChanged += HideConsoleCheckBox_CheckedChanged;

            runButton.Bounds = new Rectangle(500, 182, 90, 27);
            runButton.Text = "Run";
            runButton.Click += RunButton_Click;

            outputTextBox.Bounds = new Rectangle(10, 233, 580, 200);
            outputTextBox.Multiline = true;
            outputTextBox.ReadOnly = true;
            outputTextBox.ScrollBars = ScrollBars.Both;

            generatedFileTextBox.Bounds = new Rectangle(10, 461, 480, 23);
            openButton.Bounds = new Rectangle(500, 459, 90, 27);
            openButton.Text = "Open";
            openButton.Click += OpenButton_Click;

            Controls.AddRange(new Control[] { Label("Drawing:", 10), drawingTextBox,
                Label("Script (one command a line):", 58), scriptTextBox, hideConsoleCheckBox, runButton,
                Label("Console output:", 215), outputTextBox, Label("Generated file:", 443),
                generatedFileTextBox, openButton });
        }

        /// <summary>
        /// Every label sits at x 10, full width 580 and height 18, with y placed just above its
        /// control: for example, label y 10 sits above the drawing box at 28.
        /// </summary>
        private static Label Label(string text, int y)
        {
            return new Label { Text = text, Bounds = new Rectangle(10, y, 580, 18) };
        }

        private void HideConsoleCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Saving at once keeps the choice across restarts; the tests reload the settings to
            // confirm this.
            Properties.Settings.Default.HideConsoleWindow = hideConsoleCheckBox.Checked;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Runs on the UI thread, and the form stays unresponsive until Join returns. The 60000
        /// argument is the maximum wait in milliseconds; a test passes 1000 and sees the thread end
        /// well within 5000.
        /// </summary>
        private void RunButton_Click(object sender, EventArgs e)
        {
            // The same file is reused on every run, and its earlier content is replaced.
            string scriptFilePath = Path.Combine(Utilities.AppPath, "script.scr");
            Utilities.CreateScriptFile(scriptFilePath, scriptTextBox.Text);
            Utilities.RunAccoreconsoleApp(Path.Combine(Utilities.GetAcad2013InstallPath(), "accoreconsole.exe"),
                drawingTextBox.Text, scriptFilePath, 60000).Join();
            // When no install location is registered, the log holds the not-found message instead
            // of console output.
            outputTextBox.Text = Utilities.GetLogText();
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            Utilities.OpenDefaultViewer(generatedFileTextBox.Text);
        }
    }
}
