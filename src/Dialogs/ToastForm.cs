/*
 * Shows a small tool window with a bold title over a message, placed at the lower right of the
 * primary screen's working area and stacked above the toasts already open. ShowNotifications
 * places it, shows it without blocking and starts a timer. The first tick of that timer, or a
 * click anywhere on the window, closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// A notification shown at the bottom right of the screen that closes itself after a few
    /// seconds, or when clicked.
    /// </summary>
    public partial class ToastForm : Form
    {
        /// <summary>
        /// Copied into closeTimer.Interval by InitializeComponent.
        /// </summary>
        private const int DisplayMilliseconds = 5000;
        private const int ScreenMargin = 10;

        /// <summary>
        /// Unique among the toasts that are open: a new one is made for every form.
        /// </summary>
        public string Key { get; } = Guid.NewGuid().ToString();

        public ToastForm(string title, string message)
        {
            InitializeComponent();
            this.lblTitle.Text = title;
            this.lblMessage.Text = message;
        }

        /// <summary>
        /// Shows the toast above the taskbar, stacked over the toasts already open, and starts the
        /// timer that closes it.
        /// </summary>
        public void ShowNotifications()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            int openToasts = 0;
            foreach (Form form in Application.OpenForms)
            {
                if (form is ToastForm) openToasts++;
            }
            // Counts only the toasts open now. With n of them, Top = working-area bottom − (Height
            // + 10)·(n + 1); for example, bottom 1040, Height 130 and n = 2 give 620. The Manual
            // StartPosition set in InitializeComponent keeps this Location.
            this.Location = new Point(area.Right - this.Width - ScreenMargin,
                area.Bottom - (this.Height + ScreenMargin) * (openToasts + 1));
            this.Show();
            this.closeTimer.Start();
        }

        private void closeTimer_Tick(object sender, EventArgs e)
        {
            this.closeTimer.Stop();
            this.Close();
        }

        /// <summary>
        /// Also wired to both labels, which cover most of the form and take its clicks.
        /// </summary>
        private void Toast_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.closeTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblTitle.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            this.lblTitle.Height = 24;
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Click += new System.EventHandler(this.Toast_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Click += new System.EventHandler(this.Toast_Click);
            // 
            // closeTimer
            // 
            this.closeTimer.Interval = DisplayMilliseconds;
            this.closeTimer.Tick += new System.EventHandler(this.closeTimer_Tick);
            // 
            // ToastForm
            // 
            this.ClientSize = new System.Drawing.Size(320, 100);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ToastForm";
            this.Padding = new System.Windows.Forms.Padding(8);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Click += new System.EventHandler(this.Toast_Click);
            this.ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Timer closeTimer;
    }
}
