/*
 * Owns the tray icon, its context menu, the settings window and the poll timer. The constructor
 * reads saved settings, builds the first menu, starts a two-minute timer and launches the first
 * poll. The timer's Elapsed restarts the worker when it is idle. BuildMenu rebuilds the whole menu
 * from Program.tempstreamers, the filters and the status flags, and is called from both the tray
 * thread and the worker. ShowBalloon moves calls from other threads onto the tray's thread.
 * Clicking a channel item or a "now online" balloon opens that channel's page in the browser.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Timers;
using System.Windows.Forms;

namespace StreamNotifier
{
    public class Tray : ApplicationContext
    {
        /// <summary>
        /// Static, so Program and Twitch read and change its menu and tooltip text directly.
        /// </summary>
        public static NotifyIcon notifyIcon = new NotifyIcon();

        public static SettingsWindow settingsWindow = new SettingsWindow();
        public static System.Timers.Timer timer;
        /// <summary>
        /// Captured in the constructor; ShowBalloon sends calls made on other threads through it.
        /// </summary>
        private static System.Threading.SynchronizationContext context;

        public Tray()
        {
            context = System.Threading.SynchronizationContext.Current;
            notifyIcon.Text = ""; // as on .NET; Mono starts it as null, which BuildMenu reads
            // Deserialize runs before the first BuildMenu, which reads Program's account, filter
            // and sort fields.
            Serializer.Deserialize();
            BuildMenu();
            notifyIcon.Icon = Properties.Resources.AppIcon;
            notifyIcon.BalloonTipClicked += new EventHandler(notifyIcon_BalloonTipClicked);
            notifyIcon.BalloonTipClosed += new EventHandler(notifyIcon_BalloonTipClosed);
            notifyIcon.BalloonTipShown += new EventHandler(notifyIcon_BalloonTipShown);
            notifyIcon.MouseClick += new MouseEventHandler(notifyIcon_MouseClick);

            // A System.Timers.Timer raises Elapsed on a pool thread. connLost drops the interval
            // to 30 seconds and Fetch sets 120000 again after the first successful poll.
            timer = new System.Timers.Timer(120000); // Two Minute Default
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();

            // Starts the first poll at once instead of waiting two minutes for the first Elapsed.
            Program._worker.RunWorkerAsync();
        }

        /// <summary>
        /// Each call replaces the context menu with a new one. Both lists are re-sorted with the
        /// current order. The menu holds channel items or a status line, then a separator, possibly
        /// "Account not found.", then Settings and Exit.
        /// </summary>
        public static void BuildMenu()
        {
            IComparer comp;
            if (Program.sortAlpha)
            {
                comp = new Program.sorterClassAlpha();
            }
            else
            {
                comp = new Program.sorterClassViews();
            }
            Program.streamers.Sort(comp);
            Program.tempstreamers.Sort(comp);

            MenuItem mi;
            MenuItem statusItem = null;
            notifyIcon.ContextMenu = new ContextMenu();
            MenuItem separator = new MenuItem("-");
            MenuItem settings = new MenuItem("Settings", new EventHandler(ShowSettings));
            MenuItem exit = new MenuItem("Exit", new EventHandler(Tray.Exit));

            // A channel is shown when no filters are set or when any filter is a case-insensitive
            // substring of its display name.
            if (Program.tempstreamers.Count > 0)
            {
                foreach (string[] u in Program.tempstreamers)
                {
                    bool show = false;
                    if (Program.streamfilters.Count > 0)
                    {
                        foreach (string f in Program.streamfilters)
                        {
                            if (u[1].ToLower().Contains(f.ToLower()))
                            {
                                show = true;
                            }
                        }
                    }
                    else
                    {
                        show = true;
                    }
                    if (show)
                    {
                        if (u[2] == "null")
                        {
                            // The label must begin with the display name followed directly by '('
                            // because menuItem_Click takes the text before the first '(' as the
                            // channel.
                            mi = new MenuItem(u[1] + "(" + u[0] + ")");
                        }
                        else
                        {
                            mi = new MenuItem(u[1] + "(" + u[0] + ")\t["
                                    + u[2] + "]");
                        }
                        mi.Click += new EventHandler(Tray.menuItem_Click);
                        notifyIcon.ContextMenu.MenuItems.Add(mi);
                    }
                }
                // Channels are online but every one was filtered out, so a disabled hint takes
                // their place.
                if (Program.tempstreamers.Count > 0 && notifyIcon.ContextMenu.MenuItems.Count == 0)
                {

                    mi = new MenuItem("No streamers shown. Check your word filter settings.");
                    mi.Enabled = false;
                    notifyIcon.ContextMenu.MenuItems.Add(mi);
                }
                notifyIcon.ContextMenu.MenuItems.Add(separator);
            }
            else
            {
                // With no account set there is no status line, only Settings and Exit.
                if (Program.twitchAccount != "" && !Program.UserNotFound)
                {
                    // menuStatus is set by connLost and cleared by getFollowing, so this shows the
                    // retry status once per failure, with a single warning balloon until channels
                    // are listed again.
                    if (Program.menuStatus != "" && !Twitch.FIRSTRUNCOMPLETED)
                    {
                        statusItem = new MenuItem(Program.menuStatus);
                        if (!Program.balloonShown)
                        {
                            ShowBalloon(ToolTipIcon.Warning, "Unable to connect to Twitch servers.\nRetrying. Please wait...", "Connection Failed", 40000, false);
                            Program.balloonShown = true;
                        }
                    }
                    else if (!Program._worker.IsBusy && Program.tempstreamers.Count == 0 && !Twitch.FIRSTRUNCOMPLETED && notifyIcon.Text.Contains("Retrieving"))
                    {
                        statusItem = new MenuItem("No streamers online.");
                        ShowBalloon(ToolTipIcon.Info, "None of the streamers whom you follow are online.", "No Streamers Online.", 40000, false);
                        notifyIcon.Text = "Connected as " + Program.twitchAccount + ".\nNo streamers online.";
                    }
                    else if (Program.tempstreamers.Count == 0 && !Program.UserNotFound)
                    {
                        statusItem = new MenuItem("No streamers online.");
                    }
                    else if (Program.tempstreamers.Count == 0 && Program.UserNotFound)
                    {
                        statusItem = new MenuItem("Account not found.");
                    }

                    // In this branch tempstreamers is empty and UserNotFound is false, so the
                    // third test always holds and statusItem is set before use.
                    statusItem.Enabled = false;
                    notifyIcon.ContextMenu.MenuItems.Add(statusItem);
                    notifyIcon.ContextMenu.MenuItems.Add(separator);
                }
            }

            // The "a valid" check keeps the account error balloon from being shown again on later
            // rebuilds. It also stops polling and asks a running worker to cancel, a flag DoWork
            // reads when it starts.
            if (Program.UserNotFound)
            {
                if (!notifyIcon.BalloonTipText.Contains("a valid"))
                {
                    if (Program.twitchAccount.Trim() == "")
                    {
                        ShowBalloon(ToolTipIcon.Info, "To begin click here to update your profile information.", "Welcome to Stream Notifier", 40000, false);
                    }
                    else
                    {
                        ShowBalloon(ToolTipIcon.Error, "'" + Program.twitchAccount + "' does not appear to be a valid account.\nClick here to update your profile information.", "Account not found.", 40000, false);
                    }
                    timer.Stop();
                    if (Program._worker.IsBusy)
                    {
                        Program._worker.CancelAsync();
                    }
                    Console.WriteLine(Program._worker.CancellationPending);
                }
            }

            if (Program.UserNotFound)
            {
                statusItem = new MenuItem("Account not found.");
                statusItem.Enabled = false;
                notifyIcon.ContextMenu.MenuItems.Add(statusItem);
                notifyIcon.ContextMenu.MenuItems.Add(separator);
            }


            // The count excludes the separator and any hint item, and Settings and Exit are not
            // added yet. With 3 of 5 channels passing, the menu has 4 items and the label reads
            // "Displaying 3 out of 5". With everything filtered out, the hint and separator give 2
            // - 2 = 0.
            if (Program.streamfilters.Count > 0)
            {
                if (!notifyIcon.ContextMenu.MenuItems[0].Text.Contains("Retrieving account" ) && !notifyIcon.ContextMenu.MenuItems[0].Text.Contains("Account not") && !notifyIcon.ContextMenu.MenuItems[0].Text.Contains("No streamers online."))
                {
                    if (notifyIcon.ContextMenu.MenuItems[0].Text.Contains("No streamers shown."))
                    {
                        settings.Text = settings.Text + " [Filter: ON - Displaying " + (notifyIcon.ContextMenu.MenuItems.Count - 2) + " out of " + Program.tempstreamers.Count + " streamers]";
                    }
                    else
                    {
                        settings.Text = settings.Text + " [Filter: ON - Displaying " + (notifyIcon.ContextMenu.MenuItems.Count - 1) + " out of " + Program.tempstreamers.Count + " streamers]";
                    }
                }
            }
            notifyIcon.ContextMenu.MenuItems.Add(settings);
            notifyIcon.ContextMenu.MenuItems.Add(exit);

            // Once channels are listed, balloonShown is reset so a later connection failure warns
            // again.
            if (Program.tempstreamers.Count > 0)
            {
                Program.balloonShown = false;
                notifyIcon.Text = "Connected as " + Program.twitchAccount + ".\n" + Program.tempstreamers.Count + " streamer(s) online.";
            }
            notifyIcon.Visible = true;

        }
        /// <summary>
        /// "Foo(120)\t[Game]" yields "Foo", which is appended to the channel URL.
        /// </summary>
        private static void menuItem_Click(object sender, EventArgs e)
        {
            Process.Start("http://www.twitch.tv/" + ((MenuItem)sender).Text.Split(new char[] { '(' })[0]);
        }
        /// <summary>
        /// While balloonStatus is true, ShowBalloon drops new balloons rather than replacing the
        /// one on screen.
        /// </summary>
        public static void notifyIcon_BalloonTipShown(object sender, EventArgs e)
        {
            Program.balloonStatus = true;

        }
        public static void notifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            Program.balloonStatus = false;
            Program.LATEST = "";
        }
        /// <summary>
        /// The profile balloons open the settings window; a "now online" balloon opens the channel
        /// named by LATEST. Either way LATEST is cleared and balloons are allowed again.
        /// </summary>
        public static void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            if (((NotifyIcon)sender).BalloonTipText.Contains("update your profile"))
            {
                settingsWindow.Show();
                settingsWindow.Focus();
            }
            if (((NotifyIcon)sender).BalloonTipTitle.Contains(" is now online!"))
            {
                Process.Start("http://www.twitch.tv/" + Program.LATEST);
            }
            Program.LATEST = "";
            Program.balloonStatus = false;
        }
        /// <summary>
        /// A left click opens the context menu through NotifyIcon's non-public ShowContextMenu.
        /// </summary>
        public static void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                if (mi != null) // .NET's private ShowContextMenu; Mono has none and opens the menu on the right button only
                {
                    mi.Invoke(notifyIcon, null);
                }
            }
        }
        /// <summary>
        /// time is the display duration in milliseconds handed to ShowBalloonTip. LATEST is taken
        /// from the title here, so it matches the balloon being shown.
        /// </summary>
        public static void ShowBalloon(ToolTipIcon tti, string text, string title, int time, bool over)
        {
            // a balloon belongs to the thread that runs the tray, not to the poll's worker thread
            if (System.Threading.SynchronizationContext.Current == null)
            {
                // Send blocks the calling thread until the tray's thread has run the call.
                context.Send(delegate { ShowBalloon(tti, text, title, time, over); }, null);
                return;
            }
            if (Program.displayBalloon)
            {
                if (!Program.balloonStatus)
                {
                    notifyIcon.BalloonTipIcon = tti;
                    Program.LATEST = title.Split(' ')[0];
                    notifyIcon.BalloonTipText = text;
                    notifyIcon.BalloonTipTitle = title;
                    notifyIcon.ShowBalloonTip(time);
                    SendKeys.SendWait("{ESC}");
                }
            }
        }
        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException while the worker is busy, so a tick that
        /// arrives during a long poll is skipped.
        /// </summary>
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!Program._worker.IsBusy)
            {
                Program._worker.RunWorkerAsync();
            }
        }
        public static void ShowSettings(object sender, EventArgs e)
        {
            if (settingsWindow.Visible)
            {
                settingsWindow.Focus();
            }
            else
            {
                settingsWindow.Show();
                settingsWindow.Focus();
            }
        }
        public static void Exit(Object sender, EventArgs e)
        {
            // The icon is hidden first so it leaves the notification area before the message loop
            // ends.
            notifyIcon.Visible = false;

            settingsWindow.Dispose();

            Application.Exit();
        }


    }
}
