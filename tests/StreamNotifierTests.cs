/*
 * Runs the tray end to end in one process against a Python stub, which serves followed and live
 * channels plus update data over HTTP on a loopback port. One STA thread owns the tray and runs
 * its message loop. Each test resets Program's static state, drives the UI through that thread's
 * synchronization context and waits for background polls to finish. Tests run one at a time
 * because they share those statics, and any test named Exit… runs last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StreamNotifier.Tests
{
    // Exit ends the tray's message loop, so it runs last.
    public class ExitLast : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            // OrderBy on a bool sorts false before true, so names starting with Exit go after all
            // others, and the stable sort keeps the rest in their given order.
            return testCases.OrderBy(t => t.TestMethod.Method.Name.StartsWith("Exit"));
        }
    }

    // Each test starts the tray as Main does, on one thread that runs the message loop, against stubs/stub.py.
    [TestCaseOrderer("StreamNotifier.Tests.ExitLast", "SNotifier.Tests")]
    public class StreamNotifierTests : IDisposable
    {
        /// <summary>
        /// The stub reads its JSON answers from this file, which Serve rewrites between polls.
        /// </summary>
        static readonly string data = Path.GetTempFileName();
        /// <summary>
        /// Base URL of the stub; Reset points both the Twitch API and the update host settings
        /// under it.
        /// </summary>
        static readonly string host = "http://127.0.0.1:" + FreePort() + "/";
        /// <summary>
        /// The stub gets the port and the data file path as arguments; StartTray registers its kill
        /// on domain unload.
        /// </summary>
        static readonly Process stub = Process.Start(new ProcessStartInfo("python3",
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/stub.py") + " " + new Uri(host).Port + " " + data) { UseShellExecute = false });
        static SynchronizationContext context;
        static Thread ui;

        // Mono may set up Tray's statics when a method that names them is compiled: the tray's thread does it first.
        public StreamNotifierTests()
        {
            // xUnit builds a new instance for each test, so the static thread field keeps the tray
            // thread from starting more than once.
            if (ui == null)
            {
                StartTray();
            }
            Reset();
        }

        static void StartTray()
        {
            AppDomain.CurrentDomain.DomainUnload += delegate { stub.Kill(); };
            ManualResetEventSlim ready = new ManualResetEventSlim();
            ui = new Thread(delegate ()
            {
                // Touching Tray.settingsWindow here makes this thread run Tray's static setup.
                // Creating a control installs the Windows Forms synchronization context that is
                // captured next.
                Tray.settingsWindow.CreateControl();
                context = SynchronizationContext.Current;
                // Set before Application.Run, so StartTray returns once the context exists; calls
                // sent earlier wait until the loop pumps.
                ready.Set();
                Application.Run();
            });
            // Windows Forms needs a single-threaded apartment on its UI thread.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.Wait();
        }

        static void Reset()
        {
            // A fresh random directory per test keeps one test's saved settings away from the
            // next. The trailing slash matters because file names are appended to PATH directly.
            Program.PATH = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + "/";
            Program.streamers.Clear();
            Program.OLDstreamers.Clear();
            Program.tempstreamers.Clear();
            Program.streamfilters.Clear();
            Program.twitchAccount = "";
            Program.menuStatus = "";
            Program.displayBalloon = true;
            Program.balloonStatus = false;
            Program.sortAlpha = false;
            Program.UserNotFound = false;
            Twitch.FIRSTRUNCOMPLETED = false;
            Tray.notifyIcon.BalloonTipText = Tray.notifyIcon.BalloonTipTitle = "";
            Properties.Settings.Default["TwitchApi"] = host + "kraken/";
            Properties.Settings.Default["UpdateHost"] = host + "SNotifier/";
            // Default live set: Amy with 5 viewers, Zed with 10.
            Serve("Amy:5", "Zed:10");
            // Waits up to 100 × 100 ms = 10 s for the stub to answer, since on the first test it
            // may still be starting.
            for (int i = 0; i < 100 && !Answers(host + "SNotifier/update"); i++)
            {
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // Skipped when no timer exists yet; stopping it keeps a tick from starting a poll
            // during the next test.
            if (Tray.timer != null)
            {
                Tray.timer.Stop();
            }
        }

        // "viewer" follows amy, zed, kim, bo and the closed channel gone; the live ones are given as "DisplayName:viewers".
        static void Serve(params string[] live)
        {
            // For Serve("Kim:7") the live entry is keyed "kim", with display_name "Kim" and 7
            // viewers. Every live channel gets the same game and status, both holding commas, and
            // the status an accented letter.
            File.WriteAllText(data, "{\"follows\": {\"viewer\": [\"amy\", \"zed\", \"kim\", \"bo\", \"gone\"]}, \"closed\": [\"gone\"], \"live\": {"
                + String.Join(", ", live.Select(l => l.Split(':')).Select(l => "\"" + l[0].ToLower() + "\": {\"viewers\": " + l[1]
                    + ", \"game\": \"Chess, Go\", \"display_name\": \"" + l[0] + "\", \"status\": \"Caf\u00e9, live\"}"))
                + "}, \"update\": {\"version\": 35, \"notes\": \"Fixes.\", \"exe\": \"none\"}}");
        }

        static int FreePort()
        {
            // Binding port 0 makes the system choose an unused port, which is read and then
            // released for the caller.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static bool Answers(string url)
        {
            // Any WebException, such as a refused connection or an error status, counts as not
            // answering.
            try
            {
                new WebClient().DownloadString(url);
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        static void OnUi(Action a)
        {
            // Send blocks until the delegate has run on the tray's thread, so asserts that follow
            // see its effects.
            context.Send(delegate { a(); }, null);
        }

        // Runs start on the tray's thread and waits until the poll it starts has rebuilt the menu.
        static void Poll(Action start)
        {
            ManualResetEventSlim done = new ManualResetEventSlim();
            // The handler is attached before start runs, so a fast poll is not missed, and
            // detached afterwards, so later polls cannot set this event.
            RunWorkerCompletedEventHandler h = delegate { done.Set(); };
            Program._worker.RunWorkerCompleted += h;
            OnUi(start);
            // The 30 s cap makes a poll that never ends fail the test instead of hanging it.
            Assert.True(done.Wait(30000), "the poll ends");
            Program._worker.RunWorkerCompleted -= h;
        }

        static string[] Menu()
        {
            // Item texts in order, with "-" for separators.
            return Tray.notifyIcon.ContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray();
        }

        [Fact]
        public void FirstStart_WithoutSavedSettings_WelcomesAndItsBalloonOpensSettings()
        {
            Poll(() => new Tray());

            Assert.Equal("", Program.twitchAccount);
            Assert.NotNull(Tray.notifyIcon.Icon);
            // With no saved settings the account stays empty and the menu reports it as not found.
            Assert.Equal(new[] { "Account not found.", "-", "Settings", "Exit" }, Menu());
            Assert.Equal("Welcome to Stream Notifier", Tray.notifyIcon.BalloonTipTitle);
            // Calls the balloon click handler directly on the tray's thread.
            OnUi(() => Tray.notifyIcon_BalloonTipClicked(Tray.notifyIcon, EventArgs.Empty));
            Assert.True(Tray.settingsWindow.Visible);
            // Form.Close reports CloseReason.UserClosing, so FormClosing cancels it and hides the
            // window instead of disposing it.
            OnUi(() => Tray.settingsWindow.Close());
            Assert.False(Tray.settingsWindow.Visible);
            Assert.False(Tray.settingsWindow.IsDisposed);
        }

        [Fact]
        public void Settings_AreSavedForTheNextStartAndANewAccountIsFetchedAtOnce()
        {
            Poll(() => new Tray());
            OnUi(() => Tray.ShowSettings(null, EventArgs.Empty));
            SettingsWindow w = Tray.settingsWindow;

            // The account changes, so Save starts a worker run, which Poll waits for.
            Poll(() =>
            {
                w.accountBox.Text = "Viewer";
                w.filterBox.Text = "amy zed";
                w.balloonBox.Checked = false;
                w.sortNameButton.Checked = true;
                w.saveButton.PerformClick();
            });

            Assert.False(w.Visible);
            // Both live names hold a filter word, giving 2 out of 2, and name sorting puts Amy
            // before Zed despite her fewer viewers.
            Assert.Equal(new[] { "Amy(5)\t[Chess, Go]", "Zed(10)\t[Chess, Go]", "-", "Settings [Filter: ON - Displaying 2 out of 2 streamers]", "Exit" }, Menu());
            // Clearing the fields first shows that the values really come back from the file.
            Program.twitchAccount = "";
            Program.streamfilters.Clear();
            Program.displayBalloon = true;
            Program.sortAlpha = false;
            Serializer.Deserialize();
            Assert.Equal("Viewer", Program.twitchAccount);
            // ArrayList holds objects, so it is compared with an object array.
            Assert.Equal(new object[] { "amy", "zed" }, Program.streamfilters.ToArray());
            Assert.False(Program.displayBalloon);
            Assert.True(Program.sortAlpha);
            // Showing the window again refills the controls from the restored fields.
            OnUi(() => Tray.ShowSettings(null, EventArgs.Empty));
            Assert.Equal("amy zed", w.filterBox.Text);
            Assert.True(w.sortNameButton.Checked);
            OnUi(() => w.Close());
        }

        [Fact]
        public void Poll_ListsTheLiveFollowedChannelsByViewersOrByName()
        {
            Program.twitchAccount = "viewer";

            Poll(() => new Tray());

            // By default the sort is by viewers, most first: Zed with 10 before Amy with 5.
            Assert.Equal(new[] { "Zed(10)\t[Chess, Go]", "Amy(5)\t[Chess, Go]", "-", "Settings", "Exit" }, Menu());
            Assert.Equal("Connected as viewer.\n2 streamer(s) online.", Tray.notifyIcon.Text);
            Assert.Equal("2 streamer(s) online.", Tray.notifyIcon.BalloonTipText);
            Program.sortAlpha = true;
            // Rebuilding the menu is enough to re-sort; no new poll is needed.
            OnUi(Tray.BuildMenu);
            Assert.Equal("Amy(5)\t[Chess, Go]", Menu()[0]);
        }

        [Fact]
        public void WentLive_ChannelsNewSinceTheLastPollGetOneBalloon()
        {
            Program.twitchAccount = "viewer";
            // Only Amy is live at the first poll, so the next poll sees Kim as new.
            Serve("Amy:5");
            Poll(() => new Tray());

            Serve("Amy:5", "Kim:7");
            Program.balloonStatus = false;
            Poll(() => Program._worker.RunWorkerAsync());
            // A single new channel gets a balloon titled with its name, and its status and game as
            // text.
            Assert.Equal("Kim is now online!", Tray.notifyIcon.BalloonTipTitle);
            Assert.Equal("Caf\u00e9, live\nPlaying: Chess, Go", Tray.notifyIcon.BalloonTipText);

            Serve("Amy:5", "Kim:7", "Zed:10", "Bo:1");
            Program.balloonStatus = false;
            Poll(() => Program._worker.RunWorkerAsync());
            Assert.Equal("New streamers online!", Tray.notifyIcon.BalloonTipTitle);
            // Zed and Bo are new in this poll and share one balloon; Amy and Kim were live before
            // and are not named.
            Assert.Equal("Zed, and Bo are now online!", Tray.notifyIcon.BalloonTipText);
        }

        [Fact]
        public void Filter_ListsAndAnnouncesOnlyStreamersWhoseNamesHoldAWord()
        {
            Program.twitchAccount = "viewer";
            // The words match regardless of case: "ZE" keeps Zed, Amy holds neither word and is
            // hidden, so 1 of 2 is shown.
            Program.streamfilters.AddRange(new[] { "ZE", "ki" });
            Poll(() => new Tray());
            Assert.Equal(new[] { "Zed(10)\t[Chess, Go]", "-", "Settings [Filter: ON - Displaying 1 out of 2 streamers]", "Exit" }, Menu());

            Serve("Amy:5", "Zed:10", "Kim:7", "Bo:1");
            Program.balloonStatus = false;
            Poll(() => Program._worker.RunWorkerAsync());
            // Kim and Bo are new, but only Kim holds a filter word, so the balloon announces Kim
            // alone.
            Assert.Equal("Kim is now online!", Tray.notifyIcon.BalloonTipTitle);

            Program.streamfilters.Clear();
            Program.streamfilters.Add("nobody");
            OnUi(Tray.BuildMenu);
            // A word no name holds hides all four, and the menu shows a hint in their place.
            Assert.Equal(new[] { "No streamers shown. Check your word filter settings.", "-", "Settings [Filter: ON - Displaying 0 out of 4 streamers]", "Exit" }, Menu());
        }

        [Fact]
        public void AccountNotFound_IsShownAndStopsPolling()
        {
            Program.twitchAccount = "nobody";

            Poll(() => new Tray());

            Assert.Equal(new[] { "Account not found.", "-", "Settings", "Exit" }, Menu());
            Assert.Equal("Account not found.", Tray.notifyIcon.BalloonTipTitle);
            // After an unknown account the timer is stopped, so no further polls run.
            Assert.False(Tray.timer.Enabled);
        }

        [Fact]
        public void ConnectionLost_IsShownAndRetriedEvery30Seconds()
        {
            Program.twitchAccount = "viewer";
            Poll(() => new Tray());

            // Points the API at a port nobody listens on, so the next poll's request fails.
            Properties.Settings.Default["TwitchApi"] = "http://127.0.0.1:" + FreePort() + "/kraken/";
            Program.balloonStatus = false;
            Poll(() => Program._worker.RunWorkerAsync());

            Assert.Equal(new[] { "Connection failed: Retrying...", "-", "Settings", "Exit" }, Menu());
            Assert.Equal("Connection Failed", Tray.notifyIcon.BalloonTipTitle);
            // Retrying every 30000 ms, that is 30 s.
            Assert.Equal(30000, Tray.timer.Interval);
            Assert.True(Tray.timer.Enabled);
        }

        [Fact]
        public void Update_CheckOfAVersionThatIsNotNewerShowsNothing_AndAFailedDownloadKeepsTheProgram()
        {
            // Runs on a pool thread with a 10 s cap: a dialog opened by Check would block, and the
            // wait would fail.
            Assert.True(Task.Run(() => new Update(Program.APPVERSION).Check()).Wait(10000), "no dialog waits");

            // SNUpdater.exe -update, as Update starts it, against a stand-in that has no program to hand out
            string bin = AppDomain.CurrentDomain.BaseDirectory + "/";
            // The test program is copied as the updater, with its config's update host rewritten
            // to the stub.
            File.Copy(bin + "SNotifier.exe", Program.PATH + "SNUpdater.exe");
            File.WriteAllText(Program.PATH + "SNUpdater.exe.config", Regex.Replace(File.ReadAllText(bin + "SNotifier.exe.config"), "<value>[^<]*/SNotifier/<", "<value>" + host + "SNotifier/<"));
            // Known content, so the check below can tell whether the update replaced this file.
            File.WriteAllText(Program.PATH + "SNotifier.exe", "old");
            Assert.True(Process.Start(new ProcessStartInfo("mono", Program.PATH + "SNUpdater.exe -update") { UseShellExecute = false }).WaitForExit(30000));
            // The file still holds "old" after the updater exits.
            Assert.Equal("old", File.ReadAllText(Program.PATH + "SNotifier.exe"));
        }

        [Fact]
        public void Exit_HidesTheIconAndEndsTheProgram()
        {
            Poll(() => new Tray());

            // Exit runs on the tray's thread, like a menu click.
            OnUi(() => Tray.Exit(null, EventArgs.Empty));

            Assert.False(Tray.notifyIcon.Visible);
            // Exit ends Application.Run, so the tray thread finishes within 10 s.
            Assert.True(ui.Join(10000), "the message loop ends");
        }
    }
}
