using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ActOutlookAddIn.Dialogs
{
	/// <summary>
	/// COM visibility lets the hosted page's script call this form's public methods, such as
	/// setLoginStatus, through the scripting object assigned below.
	/// </summary>
	[ComVisibleAttribute(true)]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class NewActivity : System.Windows.Forms.Form
	{
		private System.Windows.Forms.WebBrowser WebBrowser;
		protected Object flags = 0x0;
		protected Object targetFrame = string.Empty;
		protected byte[] postData = null;
		protected Object headers = string.Empty;
		protected IWin32Window _parent = null;
		protected string displayName = string.Empty;
		protected string emailAddress = string.Empty;
		protected string _databaseInfo = null;
		protected Guid[] _contactGuids = null;
		protected string _creationTime = null;
		protected string _subject = null;
		protected string _body = null;
		protected bool isLoggedIn = false;
		protected string defaultURL = string.Empty;
		protected string defaultVirtual = string.Empty;
		protected string url = string.Empty; //URL with port but without virtual directory
		protected string virtualName = string.Empty; //Virtual directory name without the URL
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		public NewActivity(IWin32Window parent, string displayName, string emailAddress,
			string databaseInfo, Guid[] ContactGuids, string creationTime, string subject, string body, string url, string virtualFolderName)
		{
			try
			{
				InitializeComponent();

				WebBrowser.AllowWebBrowserDrop = false;
				WebBrowser.IsWebBrowserContextMenuEnabled = false;
				WebBrowser.WebBrowserShortcutsEnabled = false;
				WebBrowser.ObjectForScripting = this;
				// The blank page gives the control a first document; its body lacks the close
				// marker, so the events it raises leave the window open.
				WebBrowser.Navigate("about:blank", null, null, null);
                this._parent = parent;
				this.displayName = displayName;
				this.emailAddress = emailAddress;
				this._databaseInfo = databaseInfo;
				this._contactGuids = ContactGuids;
				this._creationTime = creationTime;
				this._subject = subject;
				this._body = body;
				this.url = url;
				// An empty url falls back to defaultURL. A null url throws here, the catch
				// swallows it, and virtualName stays unset.
				if (url.Length.Equals(0))
				{
					this.url = this.defaultURL;
				}
				this.virtualName = virtualFolderName;
				if (virtualName.Length.Equals(0))
				{
					virtualName = defaultVirtual;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Attempt to log on to the Act! web server.
		/// The web server will return a response that can be
		/// passed to setLoginStatus() through a script.
		/// </summary>
		public void LogOn()
		{
			try
			{
				//Convert the Guids into comma-delimited string
				string tempContactGuids = string.Empty;
				// Commas go only before the second and later entries, so two Guids give "a,b". An
				// empty array gives an empty string.
				foreach (Guid temp in this._contactGuids)
				{
					if (tempContactGuids != string.Empty) tempContactGuids += ",";
					tempContactGuids += temp.ToString();
				}
				// The subject is XML-escaped before URL encoding, so "A & B" is sent as
				// "A+%26amp%3b+B". The body gets URL encoding only.
				string escapedSubject = SecurityElement.Escape(this._subject);

				//Build list of parameters to log in.
				Uri uriRedir = new Uri(string.Format("{0}/{1}/{2}", url, virtualName, "Activities/OutlookActivityHelper.aspx"));
				// _databaseInfo is inserted as is, so it must already be form-safe; every other
				// value is URL-encoded.
				string values = string.Format("info={0}&name={1}&email={2}&redirUrl={3}&contactIDs={4}&creationTime={5}&subject={6}&body={7}",
					this._databaseInfo,
					HttpUtility.UrlEncode(displayName),
					HttpUtility.UrlEncode(emailAddress),
					HttpUtility.UrlEncode(uriRedir.OriginalString),
					HttpUtility.UrlEncode(tempContactGuids),
					HttpUtility.UrlEncode(this._creationTime),
					HttpUtility.UrlEncode(escapedSubject),
					HttpUtility.UrlEncode(this._body));
				//Convert it to a byte array
				postData = Encoding.UTF8.GetBytes(values);

				//Set the headers to form-encoded
				string headers = "Content-Type: application/x-www-form-urlencoded";

				//Build URL to web server
				Uri uriSilent = new Uri(string.Format("{0}/{1}/{2}", url, virtualName, "silentLogin.aspx"));

				//This call calls setLoginStatus(), which will show the activity form.
				this.WebBrowser.Navigate(uriSilent, string.Empty, postData, headers);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Set the login status flag, but the window does
		/// not actually show up. It waits the form to be fully loaded
		/// before doing that.
		/// </summary>
		public void setLoginStatus(string status)
		{
			try
			{
				// Any casing of "true" counts as success; any other value closes the window. A
				// null status throws, and the catch leaves the window open.
				this.isLoggedIn = status.ToLower() == "true";
				if (!isLoggedIn)
				{
					//Login unsuccessful, close the window
					Close();
				}
				else
				{
			   }
		   }
		   catch (Exception)
		   {
		   }
	   }

		#region Button Events

		private void NewActivity_Load(object sender, EventArgs e)
		{
		}

		public void btnExit_Click(object sender, EventArgs e)
		{
			//Close the window
			Close();
		}

		#endregion Button Events

	   #region WebBrowser Control Events
		private void NewActivity_FormClosed(object sender, FormClosedEventArgs e)
		{
			//Return focus to the parent app
			if (this._parent is Control parent)
			{
			   parent.Focus();
			}
		}

		/// <summary>
		/// All four browser events check for the marker, so the window closes at whichever stage it
		/// first appears.
		/// </summary>
		private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			TryToCloseWindow();
		}

		private void WebBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			TryToCloseWindow();
		}

		private void WebBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
		{
			TryToCloseWindow();
		}

		private void WebBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			TryToCloseWindow();
		}

		private void TryToCloseWindow()
		{
			if (WebBrowser != null && WebBrowser.Document != null
				&& WebBrowser.Document.Body != null
				&& WebBrowser.Document.Body.OuterHtml != null)
			{
				String pageText = WebBrowser.Document.Body.OuterHtml;

				// The check is a case-sensitive search of the body HTML. Stopping first halts
				// loading before the form closes.
				if (pageText.IndexOf("Close This Window") >= 0)
				{
					//We've reached the data entry screen
					//We're done with the window, so close it.
					if (this.WebBrowser != null)
					this.WebBrowser.Stop();
					this.Close();
				}
			}
		}
		#endregion WebBrowser Control Events

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewActivity));
            this.WebBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            resources.ApplyResources(this.WebBrowser, "WebBrowser");
            this.WebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.WebBrowser.Name = "WebBrowser";
            this.WebBrowser.ProgressChanged += new System.Windows.Forms.WebBrowserProgressChangedEventHandler(this.WebBrowser_ProgressChanged);
            this.WebBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.WebBrowser_Navigating);
            this.WebBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.WebBrowser_DocumentCompleted);
            this.WebBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.WebBrowser_Navigated);
            // 
            // NewActivity
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.WebBrowser);
            this.Name = "NewActivity";
            this.Load += new System.EventHandler(this.NewActivity_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.NewActivity_FormClosed);
            this.ResumeLayout(false);

		}

		#endregion
	}
}
