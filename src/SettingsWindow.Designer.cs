namespace StreamNotifier
{
    partial class SettingsWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.accountLabel = new System.Windows.Forms.Label();
            this.accountBox = new System.Windows.Forms.TextBox();
            this.filterLabel = new System.Windows.Forms.Label();
            this.filterBox = new System.Windows.Forms.TextBox();
            this.balloonBox = new System.Windows.Forms.CheckBox();
            this.sortViewersButton = new System.Windows.Forms.RadioButton();
            this.sortNameButton = new System.Windows.Forms.RadioButton();
            this.saveButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // accountLabel
            // 
            this.accountLabel.AutoSize = true;
            this.accountLabel.Location = new System.Drawing.Point(12, 15);
            this.accountLabel.Name = "accountLabel";
            this.accountLabel.Text = "Twitch account:";
            // 
            // accountBox
            // 
            this.accountBox.Location = new System.Drawing.Point(12, 33);
            this.accountBox.Name = "accountBox";
            this.accountBox.Size = new System.Drawing.Size(260, 20);
            this.accountBox.TabIndex = 0;
            // 
            // filterLabel
            // 
            this.filterLabel.AutoSize = true;
            this.filterLabel.Location = new System.Drawing.Point(12, 63);
            this.filterLabel.Name = "filterLabel";
            this.filterLabel.Text = "Word filter (words separated by spaces):";
            // 
            // filterBox
            // 
            this.filterBox.Location = new System.Drawing.Point(12, 81);
            this.filterBox.Name = "filterBox";
            this.filterBox.Size = new System.Drawing.Size(260, 20);
            this.filterBox.TabIndex = 1;
            // 
            // balloonBox
            // 
            this.balloonBox.AutoSize = true;
            this.balloonBox.Location = new System.Drawing.Point(12, 111);
            this.balloonBox.Name = "balloonBox";
            this.balloonBox.TabIndex = 2;
            this.balloonBox.Text = "Show balloon notices";
            // 
            // sortViewersButton
            // 
            this.sortViewersButton.AutoSize = true;
            this.sortViewersButton.Location = new System.Drawing.Point(12, 137);
            this.sortViewersButton.Name = "sortViewersButton";
            this.sortViewersButton.TabIndex = 3;
            this.sortViewersButton.Text = "Sort by viewers";
            // 
            // sortNameButton
            // 
            this.sortNameButton.AutoSize = true;
            this.sortNameButton.Location = new System.Drawing.Point(140, 137);
            this.sortNameButton.Name = "sortNameButton";
            this.sortNameButton.TabIndex = 4;
            this.sortNameButton.Text = "Sort by name";
            // 
            // saveButton
            // 
            this.saveButton.Location = new System.Drawing.Point(197, 167);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 5;
            this.saveButton.Text = "Save";
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // SettingsWindow
            // 
            this.AcceptButton = this.saveButton;
            this.ClientSize = new System.Drawing.Size(284, 202);
            this.Controls.Add(this.accountLabel);
            this.Controls.Add(this.accountBox);
            this.Controls.Add(this.filterLabel);
            this.Controls.Add(this.filterBox);
            this.Controls.Add(this.balloonBox);
            this.Controls.Add(this.sortViewersButton);
            this.Controls.Add(this.sortNameButton);
            this.Controls.Add(this.saveButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsWindow";
            this.Text = "Stream Notifier - Settings";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SettingsWindow_FormClosing);
            this.VisibleChanged += new System.EventHandler(this.SettingsWindow_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label accountLabel;
        internal System.Windows.Forms.TextBox accountBox;
        private System.Windows.Forms.Label filterLabel;
        internal System.Windows.Forms.TextBox filterBox;
        internal System.Windows.Forms.CheckBox balloonBox;
        internal System.Windows.Forms.RadioButton sortViewersButton;
        internal System.Windows.Forms.RadioButton sortNameButton;
        internal System.Windows.Forms.Button saveButton;
    }
}
