/*
 * Settings dialog that hides instead of closing when the user closes it. It refills its controls
 * from Program's fields each time it becomes visible, and on Save writes them back, saves them via
 * Serializer and rebuilds the tray menu.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace StreamNotifier
{
    public partial class SettingsWindow : Form
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }

        private void SettingsWindow_VisibleChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                accountBox.Text = Program.twitchAccount;
                filterBox.Text = String.Join(" ", (string[])Program.streamfilters.ToArray(typeof(string)));
                balloonBox.Checked = Program.displayBalloon;
                sortNameButton.Checked = Program.sortAlpha;
                // Both radio buttons are set explicitly, so exactly one shows the stored sort
                // order.
                sortViewersButton.Checked = !Program.sortAlpha;
            }
        }

        private void SettingsWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close becomes a hide, so the same instance serves the next opening;
            // other close reasons go ahead.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void saveButton_Click(object sender, EventArgs e)
        {
            // Compared after trimming, so surrounding whitespace alone is not a new account.
            bool accountChanged = accountBox.Text.Trim() != Program.twitchAccount;
            Program.twitchAccount = accountBox.Text.Trim();
            Program.streamfilters = new ArrayList(filterBox.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            Program.displayBalloon = balloonBox.Checked;
            Program.sortAlpha = sortNameButton.Checked;
            Serializer.Serialize();

            // A new account empties all three streamer lists and resets the first-run flag. The
            // timer and a worker run then fetch it at once, unless a poll is already running.
            if (accountChanged)
            {
                Program.streamers.Clear();
                Program.OLDstreamers.Clear();
                Program.tempstreamers.Clear();
                Program.UserNotFound = false;
                Twitch.FIRSTRUNCOMPLETED = false;
                Tray.notifyIcon.BalloonTipText = "";
            }
            Tray.BuildMenu();
            if (accountChanged)
            {
                Tray.timer.Start();
                if (!Program._worker.IsBusy)
                {
                    Program._worker.RunWorkerAsync();
                }
            }
            this.Hide();
        }
    }
}
