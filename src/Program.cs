/*
 * Runs either as the updater or as the tray app. With any command-line argument it downloads
 * SNotifier.exe from the update host, starts it and exits. Otherwise it runs the update check,
 * removes a leftover SNUpdater.exe and hands control to the Tray context. The shared static lists
 * hold stream records as string arrays laid out as viewers, display name, game, title. The
 * background worker's DoWork calls Fetch, which refills streamers through Twitch and announces
 * channels missing from OLDstreamers. On completion streamers is copied into tempstreamers, which
 * Tray.BuildMenu renders, and Tray's timer starts the worker again when it is idle.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace StreamNotifier
{
    static class Program
    {
        /// <summary>
        /// Update.Check compares this number with the integer text served by the update host and
        /// offers an update only when the served number is larger.
        /// </summary>
        public const int APPVERSION = 35;

        private enum AppStates
        {
            Idle,
            ReadingFile
        }

        /// <summary>
        /// Records from the poll in progress; Fetch clears and refills this list on every poll.
        /// </summary>
        public static ArrayList streamers = new ArrayList();
        /// <summary>
        /// Records from the previous poll, used by compareLists to find channels that have just
        /// come online.
        /// </summary>
        public static ArrayList OLDstreamers = new ArrayList();
        /// <summary>
        /// Case-insensitive substrings of display names; when empty, every channel is shown and
        /// announced.
        /// </summary>
        public static ArrayList streamfilters = new ArrayList();
        /// <summary>
        /// Copy of streamers made only when a poll finishes without error or cancellation, so the
        /// menu shows the last finished poll rather than a list Fetch has cleared and is refilling.
        /// </summary>
        public static ArrayList tempstreamers = new ArrayList();
        public static string twitchAccount = "";
        public static string menuStatus = "";
        public static string following = "";
        public static bool displayBalloon = true;
        public static bool balloonStatus = false;
        public static bool balloonShown = false;
        /// <summary>
        /// Set by Twitch.getFollowing when the account is rejected; BuildMenu then shows "Account
        /// not found.", stops the timer and cancels the worker.
        /// </summary>
        public static bool UserNotFound = false;
        public static bool save = true;
        public static bool sortAlpha = false;
        /// <summary>
        /// First word of the last balloon title; for "Foo is now online!" it is Foo, which the
        /// balloon click handler opens as the channel page.
        /// </summary>
        public static string LATEST = "";
        /// <summary>
        /// Folder of the running executable with forward slashes and a trailing slash, so file
        /// names can be appended directly.
        /// </summary>
        public static string PATH = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).Replace("\\", "/") + "/";
        public static BackgroundWorker _worker;

        public static Update update;

        /// <summary>
        /// Wires the worker before Tray's constructor calls RunWorkerAsync.
        /// </summary>
        static Program()
        {
            _worker = new BackgroundWorker();

            _worker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);

            _worker.WorkerReportsProgress = true;
            _worker.WorkerSupportsCancellation = true;
        }

        [STAThread]
        static void Main()
        {
            string[] args = Environment.GetCommandLineArgs();

            // Element 0 of GetCommandLineArgs is the program path, so any argument selects this
            // branch; Update.Check starts SNUpdater.exe with "-update" to reach it.
            if (args.Length > 1)
            {
                try
                {
                    WebClient wc = new WebClient();
                    // This process runs as the SNUpdater.exe copy, so it can overwrite
                    // SNotifier.exe; on any failure the catch is empty and Main returns, ending
                    // the process without a tray.
                    File.WriteAllBytes(Program.PATH + "SNotifier.exe", wc.DownloadData(Properties.Settings.Default.UpdateHost + "download/SNotifier.exe"));
                    Process p = new Process();
                    p.StartInfo.FileName = Program.PATH + "SNotifier.exe";
                    p.Start();
                    Tray.notifyIcon.Visible = false;
                    Environment.Exit(0);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                update = new Update(Program.APPVERSION);
                update.Check();
                update = null;

                // A leftover SNUpdater.exe shows that the download branch just started this copy,
                // so it is removed and the update is confirmed.
                if (File.Exists(Program.PATH + "SNUpdater.exe"))
                {
                    File.Delete(Program.PATH + "SNUpdater.exe");
                    MessageBox.Show("Stream Notifier has been updated to the latest version.\nThank you for using Stream Notifier.", "Update Successful", MessageBoxButtons.OK);
                }
                Application.Run(new Tray());
            }
        }

        /// <summary>
        /// Runs on a worker thread. A pending cancellation, which BuildMenu requests once the
        /// account is not found, stops the timer and rebuilds the menu with UserNotFound briefly
        /// true instead of polling.
        /// </summary>
        public static void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (Program._worker.CancellationPending)
            {
                e.Cancel = true;
                Program.UserNotFound = true;
                Tray.timer.Stop();
                Tray.BuildMenu();
                Tray.notifyIcon.Text = "Not connected.";
                Program.UserNotFound = false;
                return;
            }
            else
            {
                Program.Fetch();
                Console.WriteLine("Job finished @ " + DateTime.Now.TimeOfDay.ToString());
            }
        }
        /// <summary>
        /// An exception thrown by Fetch arrives here as e.Error; a cancelled run leaves
        /// tempstreamers and the menu unchanged.
        /// </summary>
        public static void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error During File Read");
            }
            else if (!e.Cancelled)
            {
                Program.tempstreamers = new ArrayList(Program.streamers);

                Tray.BuildMenu();
            }
        }

        /// <summary>
        /// Orders records by display name (index 1), ignoring case.
        /// </summary>
        public class sorterClassAlpha : IComparer
        {
            int IComparer.Compare(object x, object y)
            {
                return new CaseInsensitiveComparer().Compare(((object[])x)[1], ((object[])y)[1]);
            }
        }
        /// <summary>
        /// Orders by viewer count (index 0), highest first, because y is compared with x: for 50
        /// and 200 it returns 200.CompareTo(50) = 1, so 200 sorts ahead.
        /// </summary>
        public class sorterClassViews : IComparer
        {
            int IComparer.Compare(object x, object y)
            {
                return Convert.ToInt32(((object[])y)[0]).CompareTo(Convert.ToInt32(((object[])x)[0]));
            }
        }

        private static void Fetch()
        {
            Console.WriteLine("Fetch called @ " + DateTime.Now.TimeOfDay.ToString());
            Twitch t = new Twitch();
            Program.streamers.Clear();
            // following is a comma-terminated list of channel names, such as "a,b,".
            Program.following = t.getFollowing(twitchAccount.ToLower());


            // The first pass covers every followed channel. Later passes cover Twitch.FAILED,
            // which getStreamInfo adds to on web errors and removes from on success. Passes end
            // when FAILED is empty or a lone comma.
            do
            {
                string[] followers = Program.following.Split(',');

                foreach (string stream in followers)
                {
                    // connLost empties following, which stops the current pass.
                    if (Program.following == "")
                        break;


                    if (stream != "")
                    {
                        string[] streamInfo = t.getStreamInfo(stream);
                        if (streamInfo != null)
                        {
                            // A record with an empty game is not listed; a JSON null game arrives
                            // as the text "null" and is kept.
                            if (streamInfo[2] != "")
                            {
                                Program.streamers.Add(streamInfo);
                            }
                        }


                        // During the first poll, a menu that holds a single status line above its
                        // separator gets its first item replaced with progress text.
                        if (Tray.notifyIcon.ContextMenu.MenuItems.Count > 0)
                        {

                            // SHOW "Retrieving account information... This may take a moments time" if still working on initial logon.
                            if (Tray.notifyIcon.ContextMenu.MenuItems[0].Text != "Retrieving account information...")
                            {
                                if (Tray.notifyIcon.ContextMenu.MenuItems[1].Text == "-")
                                {
                                    if (!Twitch.FIRSTRUNCOMPLETED)
                                    {
                                        Tray.notifyIcon.ContextMenu.MenuItems[0].Text = "Retrieving account information... This may take a moments time.";
                                        if (!Twitch.FIRSTRUNCOMPLETED)
                                        {
                                            if (!Tray.notifyIcon.ContextMenu.MenuItems[0].Text.Contains("No streamers"))
                                            {
                                                Tray.notifyIcon.Text = "Connected as " + Program.twitchAccount + ".\nRetrieving account information...";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Once the first poll has completed, channels are requested one second apart;
                    // the first poll runs without pauses.
                    if (Twitch.FIRSTRUNCOMPLETED)
                        Thread.Sleep(1000);
                }
                // The next pass requests only the channels that failed in this one.
                Program.following = Twitch.FAILED;
            } while (Twitch.FAILED != "" && Twitch.FAILED != ",");


            // The first poll that finds anyone online marks the first run done, restores the
            // two-minute interval that connLost shortens to 30 seconds, and shows the online
            // count.
            if (Program.menuStatus == "" && !Twitch.FIRSTRUNCOMPLETED && Program.streamers.Count > 0)
            {
                Twitch.FIRSTRUNCOMPLETED = true;
                Tray.timer.Interval = 120000;
                Tray.ShowBalloon(ToolTipIcon.Info, Program.streamers.Count + " streamer(s) online.", "Connected to Twitch.TV (" + Program.twitchAccount + ")", 40000, false);
            }

            // Newly online channels are announced before OLDstreamers takes a copy of this poll's
            // list, so the next poll compares against it.
            displayOnline(compareLists());

            Program.OLDstreamers = new ArrayList(Program.streamers);

            IComparer comp;
            if (sortAlpha)
            {
                comp = new Program.sorterClassAlpha();
            }
            else
            {
                comp = new Program.sorterClassViews();
            }
            Program.streamers.Sort(comp);
            compareLists();
        }
        /// <summary>
        /// A single new channel gets its own balloon, whose title starts with the display name so a
        /// click opens that channel. Several, but not all, are joined: for A, B, C the loop builds
        /// "A, B, " then trims the last space and appends " and C", giving "A, B, and C". When
        /// every listed channel is new, as on the first poll, no balloon is shown here.
        /// </summary>
        private static void displayOnline(ArrayList users)
        {
            if (users.Count == 1)
            {
                Tray.ShowBalloon(ToolTipIcon.Info, ((string[])users[0])[3] + "\nPlaying: " + ((string[])users[0])[2], ((string[])users[0])[1] + " is now online!", 40000, false);
            }
            else if (users.Count > 1 && users.Count != Program.streamers.Count)
            {
                string names = "";
                for (int i = 0; i < users.Count; i++)
                {
                    if (i < users.Count - 1)
                        names += ((string[])users[i])[1] + ", ";
                    else
                    {
                        names = names.Remove(names.Length - 1);
                        names += " and " + ((string[])users[i])[1];
                    }
                }
                Tray.ShowBalloon(ToolTipIcon.Info, names + " are now online!", "New streamers online!", 40000, false);
            }
        }
        /// <summary>
        /// Returns records in streamers whose display name does not appear in OLDstreamers. When
        /// filters are set, only those whose name contains a filter are returned. match is reset
        /// after each record so one hit does not carry over.
        /// </summary>
        private static ArrayList compareLists()
        {
            ArrayList ret = new ArrayList();
            bool match = false;

            foreach (string[] streamer in Program.streamers)
            {
                foreach (string[] old in Program.OLDstreamers)
                {
                    if (old[1] == streamer[1])
                    {
                        match = true;
                        break;
                    }
                }
                if (!match)
                {
                    if (Program.streamfilters.Count > 0)
                    {
                        foreach (string f in Program.streamfilters)
                        {
                            if (streamer[1].ToLower().Contains(f.ToLower()))
                            {
                                ret.Add(streamer);
                                break;
                            }

                        }
                    }
                    else
                    {
                        ret.Add(streamer);
                    }
                }
                match = false;
            }
            return ret;
        }
    }
}
