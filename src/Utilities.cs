using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.Text;
using System.Threading;

namespace AccoreConsoleDemo
{
    class Utilities
    {
        /// <summary>
        /// Returns the started thread so the caller can wait on it; the result is written to the
        /// log file rather than returned.
        /// </summary>
        internal static Thread RunAccoreconsoleApp(string ApplicationPath, string drawingFilePath,
            string scriptFilePath, int maxWaitInMilliSeconds)
        {
            Thread backgroundThread = new Thread(() =>
           {
               if (!File.Exists(ApplicationPath))
               {
                   // A missing executable is reported through the log file, the same channel the
                   // console output uses.
                   LogOutput("Location of accoreconsole.exe not found !");
                   return;
               }

               //if already open kill this, if possible
               Process[] proc = Process.GetProcessesByName(
                   Path.GetFileNameWithoutExtension(ApplicationPath));
               // Every running process with the same executable name is killed, not only ones this
               // tool started.
               foreach (Process p in proc)
               {
                   try
                   {
                       p.Kill();
                   }
                   catch (Exception)
                   {
                       // One that has exited meanwhile or belongs to another user is left as it is.
                   }
                   p.Dispose();
               }

               // Both paths are quoted so paths containing spaces stay single arguments.
               string arguments = string.Format("/i \"{0}\" /s \"{1}\" /l en-US", drawingFilePath, scriptFilePath);

               StringBuilder output = new StringBuilder();
               Process process = new Process();
               process.StartInfo.FileName = ApplicationPath;
               process.StartInfo.Arguments = arguments;
               if (!Properties.Settings.Default.HideConsoleWindow)
               {
                   // Shell execute cannot be combined with redirected output, so the visible
                   // console mode leaves its output uncaptured.
                   process.StartInfo.UseShellExecute = true;
                   process.StartInfo.CreateNoWindow = false;
               }
               else
               {
                   process.StartInfo.UseShellExecute = false;
                   process.StartInfo.CreateNoWindow = true;
                   process.StartInfo.RedirectStandardOutput = true;
                   // The output is read as it comes, so a full pipe can't stall the process and the
                   // wait below stays the limit.
                   process.OutputDataReceived += (sender, e) => { lock (output) if (e.Data != null) output.AppendLine(e.Data); };
               }
               
               process.Start();
               if (Properties.Settings.Default.HideConsoleWindow)
                   process.BeginOutputReadLine();
               // This returns once the wait elapses even if the process is still running, and then
               // the output read so far is logged; after an exit, the second wait lets the last
               // output arrive.
               if (process.WaitForExit(maxWaitInMilliSeconds))
                   process.WaitForExit();

               // Standard output is only redirected when the console is hidden, so the visible mode
               // has none to log.
               if (Properties.Settings.Default.HideConsoleWindow)
                   lock (output) LogOutput(output.ToString());
               else
                   LogOutput("Console output not available if \"Hide Console Window\" setting is unchecked.");
           });
            
            backgroundThread.Start();
            return backgroundThread;
        }

        internal static void CreateScriptFile(string filePath, string sContent)
        {
            string sPath = Path.GetDirectoryName(filePath);
            if (!System.IO.Directory.Exists(sPath))
                System.IO.Directory.CreateDirectory(sPath);

            DeleteIfExists(filePath);
            
            // The script is written as UTF-16, and false makes the writer overwrite rather than
            // append.
            TextWriter tw = new StreamWriter(filePath, false, Encoding.Unicode);
            tw.Write(sContent);
            tw.Flush();
            tw.Close();
        }

        internal static bool DeleteIfExists(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch
            {
                // Any failure to delete is swallowed and reported as false; its callers
                // ignore the result.
                return false;
            }
            return true;
        }

        internal static string GetAcad2013InstallPath()
        {
            string mKey = string.Empty;
            string mAcadVersion = string.Empty;
            string mAcadLocation = string.Empty;
           
            mAcadVersion = "R19.0\\";

            mKey = "ACAD-B001:409";

            mAcadLocation = GetRegistryValueHKLM(
                "Software\\Autodesk\\AutoCAD\\" + mAcadVersion + mKey, "AcadLocation");
            return mAcadLocation;
        }

        internal static string GetRegistryValueHKLM(string subKey, string keyName)
        {
            string mValue = string.Empty;

            // get the key subKey in HKLM
            RegistryKey localKey = Registry.LocalMachine;
            RegistryKey mRegKey = localKey.OpenSubKey(subKey);

            // if the subkey doesn't exist in HKLM, return an empty string
            if (mRegKey != null)
            {
                object mRegKeyValue = mRegKey.GetValue(keyName);

                // if the requested key doesn't exist, return an empty string
                if (mRegKeyValue != null)
                {
                    mValue = mRegKeyValue.ToString();
                }
                mRegKey.Close();
            }

            // Empty when either the subkey or the named value is missing.
            return mValue;
        }

        internal static void LogOutput(string sContent)
        {
            string mFilePath = Path.Combine(AppPath, "LastRun.log");

            string sPath = Path.GetDirectoryName(mFilePath);
            if (!System.IO.Directory.Exists(sPath))
                System.IO.Directory.CreateDirectory(sPath);

            // Each call replaces the previous file, so the log only ever holds the last message
            // written.
            DeleteIfExists(mFilePath);

            TextWriter tw = new StreamWriter(mFilePath);
            tw.Write(sContent);
            tw.Flush();
            tw.Close();
        }

        internal static string GetLogText()
        {
            string mContent = string.Empty;
            string mFilePath = Path.Combine(AppPath, "LastRun.log");
            if (File.Exists(mFilePath))
            {
                TextReader tr = new StreamReader(mFilePath);
                mContent = tr.ReadToEnd();

                // Backspace characters from the console output are stripped so they don't reach
                // the displayed text.
                mContent = mContent.Replace("\x08", "");
                
                tr.Close();
            }
            return mContent;
        }

        internal static string AppPath
        {
            get
            {
                return Path.GetDirectoryName(Application.ExecutablePath);
            }
        }
        /// <summary>
        /// Uses the user's default viewer to open the file at the specified location.
        /// </summary>
        /// <param name="filePath">Location of the file to open</param>
        internal static void OpenDefaultViewer(string filePath)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.Verb = "open";
            info.WindowStyle = ProcessWindowStyle.Maximized;
            info.FileName = filePath;
            info.UseShellExecute = true;
            try
            {
                Process.Start(info);
            }
            catch (Exception)
            {

                // If no viewer can be started, the path is shown so the user can still find the
                // file.
                MessageBox.Show("Generated file : " + filePath);
            }
        }
    }
}
