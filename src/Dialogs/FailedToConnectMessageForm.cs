/*
 * Shows a fixed-size, topmost, centred WinForms message form reporting that the web connection
 * failed, with a close button and a help link. The constructor builds the designer controls,
 * records the thread's UI culture name, and then swaps in resource strings and picks the help
 * language. German and French cultures get their own language code; every other culture keeps the
 * English default. Clicking the link starts a process with the link's displayed text, so that text
 * is the address itself.
 */
using System;
using System.Diagnostics;
namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// Displays a message to user when the web plugin failed to connect or did not download.
    /// </summary>
    public partial class FailedToConnectMessageForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Captured once at construction; later changes to the thread's culture do not affect the
        /// link.
        /// </summary>
        private string _uiCultureName = "";
        public FailedToConnectMessageForm()
        {
            InitializeComponent();
            _uiCultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            ConfigureStrings();
        }

        private void ConfigureStrings()
        {
            string helpLanguage = "en-us";
            lblMessage.Text = Properties.Resources.FailedToConnectDialog_lblMessage_Text;
            this.Text = Properties.Resources.FailedToConnectDialog_Title_Text;
            btnClose.Text = Properties.Resources.FailedToConnectDialog_BtnClose_Text;
            // Only the part before the first hyphen counts, so de-DE, de-AT and de all map to de.
            // An empty culture name yields an empty part and keeps the English default.
            switch (_uiCultureName.ToLower().Split('-')[0])
            {
                case "de":
                    helpLanguage = "de";
                    break;
                case "fr":
                    helpLanguage = "fr";
                    break;
            }
            // The chosen language code is inserted into the help address, which becomes the link
            // text.
            lnkActHelpUrl.Text = string.Format("https://help.vendor.example/hc/{0}/articles/360024432653", helpLanguage);

        }

        private void lnkActHelpUrl_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            var target = this.lnkActHelpUrl.Text;
            System.Diagnostics.Process.Start(target);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        #region Windows Form Designer generated code
        /// <summary>
        ///  Clean up any resources being used.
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

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.lnkActHelpUrl = new System.Windows.Forms.LinkLabel();
            this.btnClose = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(80, 27);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(260, 42);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Act! for Outlook was unable to connect to the Web API. For more details click the link below.";
            // 
            // lnkActHelpUrl
            // 
            this.lnkActHelpUrl.AutoSize = true;
            this.lnkActHelpUrl.Location = new System.Drawing.Point(80, 69);
            this.lnkActHelpUrl.Name = "lnkActHelpUrl";
            this.lnkActHelpUrl.Size = new System.Drawing.Size(103, 13);
            this.lnkActHelpUrl.TabIndex = 1;
            this.lnkActHelpUrl.TabStop = true;
            this.lnkActHelpUrl.Text = "http://www.vendor.example";
            this.lnkActHelpUrl.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkActHelpUrl_LinkClicked);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(346, 22);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::ActOutlookAddIn.Properties.Resources.logo;
            this.pictureBox1.Location = new System.Drawing.Point(13, 22);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(47, 47);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // FailedToConnectMessageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(454, 141);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lnkActHelpUrl);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FailedToConnectMessageForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Act! for Outlook";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.LinkLabel lnkActHelpUrl;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.PictureBox pictureBox1;
    }
}
