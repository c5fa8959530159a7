/*
 * Compares APPVERSION with the integer text served by the update host. If the served number is
 * newer and the user agrees, it copies the running executable to SNUpdater.exe, starts that copy
 * with an argument and exits, so the copy runs Program.Main's download branch. A failed request
 * shows a message and lets startup continue.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace StreamNotifier
{
    class Update
    {
        private int version;
        private WebClient wc;

        public Update(int v)
        {
            this.version = v;
        }

        public void Check()
        {
            wc = new WebClient();
            // The version and notes replies are read as ASCII text.
            wc.Encoding = Encoding.ASCII;
            string version = "";
            string notes = "";
            try
            {
                version = wc.DownloadString(Properties.Settings.Default.UpdateHost + "update").Trim();
                notes = wc.DownloadString(Properties.Settings.Default.UpdateHost + "notes").Trim();
                wc = null;
            }
            catch
            {
                wc = null;
                MessageBox.Show("Unable to connect to host 'updates.example' to check for updates. Either the host is down or you're not connected to the internet. Click OK to continue.",
                    "Checking for updates failed!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                return;
            }
            int v;

            // A reply that is not an integer is ignored silently; with APPVERSION 35, a reply of
            // "36" prompts and "35" does not.
            if (Int32.TryParse(version, out v))
            {
                if (v > this.version)
                {
                    DialogResult result = MessageBox.Show("A new version of Stream Notifier is available for download. Click OK to download the latest version of Stream Notifier!"
                    + "\n\nRELEASE NOTES:\n" + notes, "Software update available", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                    if (result == DialogResult.OK)
                    {
                        // File.Copy without overwrite throws when the target exists, so any old
                        // copy is removed first; File.Delete does not throw for a missing file.
                        File.Delete(Program.PATH + "SNUpdater.exe");
                        // For the default application domain, FriendlyName is the executable's
                        // file name, so this copies the running program.
                        File.Copy(Program.PATH + AppDomain.CurrentDomain.FriendlyName, Program.PATH + "SNUpdater.exe");
                        Process p = new Process();
                        p.StartInfo.FileName = Program.PATH + "SNUpdater.exe";
                        // Main tests only that an argument is present; this value is never read.
                        p.StartInfo.Arguments = "-update";
                        p.Start();
                        Tray.notifyIcon.Visible = false;
                        Environment.Exit(0);
                    }

                }
            }
        }

        /// <summary>
        /// Disposes the WebClient if it is still set when the object is finalized.
        /// </summary>
        ~Update()
        {
            if (wc != null)
            {
                wc.Dispose();
            }
        }
    }
}
