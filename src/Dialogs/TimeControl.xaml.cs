using System.Windows;
using System.Windows.Controls;

namespace ActOutlookAddIn.Dialogs
{
	/// <summary>
	/// Interaction logic for TimeControl.xaml
	/// </summary>
	public partial class TimeControl : UserControl
	{
		/// <summary>
		/// The constructor adds no items to HourControl or MinuteControl.
		/// </summary>
		public TimeControl()
		{
			InitializeComponent();
		}
	}
}
