using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;


namespace ActOutlookAddIn.Dialogs
{
	/// <summary>
	/// Interaction logic for PasswordForm.xaml
	/// </summary>
	public partial class PasswordForm : Window
	{
		public PasswordForm()
		{
			InitializeComponent();
			LocalizeStrings();
		}

		private void LocalizeStrings()
		{
			lblPassword.Text = Properties.Resources.PasswordForm_lblPassword;
			btnOk.Content = Properties.Resources.PasswordForm_btnOk;
			// The Cancel label reuses the AttachContacts resource string.
			btnCancel.Content = Properties.Resources.AttachContacts_btnCancel;
		}

		/// <summary>
		/// Starts the integration executable from the install path with "relog". A failure is
		/// shown to the user, and the window still closes.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo();
				string strInstallPath = AddinISPAHelper.GetActInstallPath(AddinISPAHelper.ServiceProviderType.Windows);
				startInfo.FileName = strInstallPath + "\\Act!.integration.exe";
				startInfo.Arguments = "relog";
				Process.Start(startInfo);
				MessageBox.Show("Outlook will need to be restarted inorder for the Act! addin to be enabled.");
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
