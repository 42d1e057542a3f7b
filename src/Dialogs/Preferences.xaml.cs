/*
 * A WPF preferences dialog for auto attach and quick attach history recording and for accepted
 * meetings. The constructor gets the log service, fills five combo boxes from dictionaries
 * supplied by the preference service, and sets the check boxes and combo selections from the
 * current HistoryRecordingOptions values. On OK, SetChangedPreferences compares each control with
 * its stored option and appends only the values that differ, as key and text pairs, to
 * ChangedPreferences before the dialog closes with true. Nothing is written back to
 * HistoryRecordingOptions here. Cancel closes with false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Diagnostics;
using R = ActOutlookAddIn.Properties.Resources;

using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using ActOutlookAddIn.Services;

namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>
    public partial class Preferences : Window
    {
        private const string LOG_SOURCE = "Preferences";
        /// <summary>
        /// Every method here logs through this; it is assigned before anything else in the
        /// constructor.
        /// </summary>
        private ILogSupport _log = null;

        public Preferences()
        {
            // Any exception raised while building the window is logged and swallowed, so the
            // constructor still returns a window whose controls may be only partly set.
            try
            {
                _log = ServiceContainer.Current.Get<ILogSupport>();
                _log.LogDebug(">>Preferences");
                InitializeComponent();
                InitializeStrings();
                _log.LogDebug("<<Preferences");
            }
            catch (Exception ex)
            {
                _log.LogDebug($"Preferences * !!! Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// Starts empty for each dialog instance and is filled only by SetChangedPreferences. Each
        /// pair holds a preference key and the new value as text, in the order the controls are
        /// compared.
        /// </summary>
        public List<KeyValuePair<string, string>> ChangedPreferences { get; } = new List<KeyValuePair<string, string>>();

        public bool? ShowDialog(bool doInterop)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Makes the process's main window the owner so the dialog opens modally over it; a
            // zero handle leaves the dialog unowned.
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
            return this.ShowDialog();
        }

        private void InitializeStrings()
        {
            try
            {
                _log.LogDebug(">>InitializeStrings");
                _log.LogDebug("Bind control data sources for ComboBoxes");
                var prefSvc = ServiceContainer.Current.Get<IPreferenceService>();
                // In each dictionary, Key is the option name that SetChangedPreferences compares
                // and saves, and Value is the text shown. The three history-type combos share one
                // dictionary instance.
                Dictionary<string, string> histRecOpts = prefSvc.GetHistoryRecordingOptions();
                Dictionary<string, string> histCont = prefSvc.GetHistoryContactsOptions();
                Dictionary<string, string> activityCreateOptions = prefSvc.GetActivityRecordingOptions();

                this.cmbAASentHistoryType.ItemsSource = histRecOpts;
                this.cmbAASentHistoryType.DisplayMemberPath = "Value";
                this.cmbAASentHistoryType.SelectedValuePath = "Key";
                // SelectedIndex is set to the stored option's integer value, so the dictionary
                // must enumerate its entries in the same order as that option's values; for
                // example, a stored value of 2 selects the third entry.
                this.cmbAASentHistoryType.SelectedIndex = (int)HistoryRecordingOptions.AASentHistoryType;

                this.cmbAARcvdHistoryType.ItemsSource = histRecOpts;
                this.cmbAARcvdHistoryType.DisplayMemberPath = "Value";
                this.cmbAARcvdHistoryType.SelectedValuePath = "Key";
                this.cmbAARcvdHistoryType.SelectedIndex = (int)HistoryRecordingOptions.AARcvdHistoryType;

                this.cmbQAHistoryType.ItemsSource = histRecOpts;
                this.cmbQAHistoryType.DisplayMemberPath = "Value";
                this.cmbQAHistoryType.SelectedValuePath = "Key";
                this.cmbQAHistoryType.SelectedIndex = (int)HistoryRecordingOptions.QAHistoryType;

                this.cmbQAContactsToBeAttached.ItemsSource = histCont;
                this.cmbQAContactsToBeAttached.DisplayMemberPath = "Value";
                this.cmbQAContactsToBeAttached.SelectedValuePath = "Key";
                this.cmbQAContactsToBeAttached.SelectedIndex = (int)HistoryRecordingOptions.QAContactsToBeAttached;

                this.cmbAcceptedMeeting.ItemsSource = activityCreateOptions;
                this.cmbAcceptedMeeting.DisplayMemberPath = "Value";
                this.cmbAcceptedMeeting.SelectedValuePath = "Key";
                // The same positional rule applies to the meeting options dictionary.
                this.cmbAcceptedMeeting.SelectedIndex = (int)HistoryRecordingOptions.AppointmentEditCreateOptions;

                _log.LogDebug("Non-bound controls");
                // Check boxes mirror the stored booleans and are read back with IsChecked.Value on
                // save.
                this.chkAASentHistoryIsPrivate.IsChecked = HistoryRecordingOptions.AASentHistoryIsPrivate;
                this.chkAASentExcludeMyRecord.IsChecked = HistoryRecordingOptions.AASentExcludeMyRecord;
                this.chkAARcvdHistoryIsPrivate.IsChecked = HistoryRecordingOptions.AARcvdHistoryIsPrivate;
                this.chkQAHistoryIsPrivate.IsChecked = HistoryRecordingOptions.QAHistoryIsPrivate;
                this.chkQACreateMissingContacts.IsChecked = HistoryRecordingOptions.QACreateMissingContacts;
                this.chkQAExcludeMyRecordForContacts.IsChecked = HistoryRecordingOptions.QAExcludeMyRecordForContacts;

                // Labels and headings come from resources. All three private boxes share one
                // string, both exclude-my-record boxes share another, and Cancel reuses a string
                // from another dialog.
                this.lblTitle.Content = R.Preferences_lblTitle;

                this.tabAutoAttach.Header = R.Preferences_tabAutoAttach;
                this.txtAAGuideText.Text = R.Preferences_txtAAGuideText;
                this.lblAASentHistoryType.Text = R.Preferences_lblAASentHistoryType;
                this.chkAASentHistoryIsPrivate.Content = R.Preferences_Private;
                this.chkAASentExcludeMyRecord.Content = R.Preference_ExcludeMyRecord;
                this.chkQACreateMissingContacts.Content = R.Preferences_chkQACreateMissingContacts;
                this.chkQAExcludeMyRecordForContacts.Content = R.Preference_ExcludeMyRecord;
                this.chkAARcvdHistoryIsPrivate.Content = R.Preferences_Private;
                this.chkQAHistoryIsPrivate.Content = R.Preferences_Private;

                this.lblAARcvdHistoryType.Text = R.Preferences_lblAARcvdHistoryType;

                this.tabQuickAttach.Header = R.Preferences_tabQuickAttach;
                this.txtQAHistoryGuideText.Text = R.Preferences_txtQAHistoryGuideText;
                this.lblQAHistoryType.Content = R.Preferences_lblQAHistoryType;
                this.txtQAContactGuideText.Text = R.Preferences_txtQAContactGuideText;
                this.lblQAContactsToBeAttached.Content = R.Preferences_lblQAContactsToBeAttached;

                this.btnOK.Content = R.Preferences_btnOK;
                this.btnCancel.Content = R.AttachContacts_btnCancel;
                this.txtRecordAccept.Text = R.Preferences_txtRecordAccept_Text;
                this.lblAutoAddActivityAction.Text = R.Preferences_lblAutoAddActivityAction_Text;
                _log.LogDebug("<<InitializeStrings");
            }
            catch (Exception ex)
            {
                // Failures are only logged. Controls set before the failing step keep their
                // values, and later ones are left unset.
                _log.LogDebug($"InitializeStrings * !!! Exception: {ex.Message}");
                _log.LogDebug($"InitializeStrings * !!! Exception: {ex.StackTrace}");
                _log.LogDebug($"InitializeStrings * !!! InnerException: {ex.InnerException?.Message}");
                _log.LogDebug($"InitializeStrings * !!! InnerException: {ex.InnerException?.StackTrace}");
            }
        }

        /// <summary>
        /// Marks the event handled, so it stops routing further, whenever the current item is one
        /// of the two named tabs; any other tab, or none, leaves it unhandled.
        /// </summary>
        private void emailPreferencesTabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var parent = (TabControl)sender;
            var currentTab = (TabItem)parent?.Items?.CurrentItem;

            switch (currentTab?.Name)
            {
                case "tabAutoAttach":
                    e.Handled = true;
                    break;
                case "tabQuickAttach":
                    e.Handled = true;
                    break;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Changes are collected before DialogResult is set, because setting it closes the
            // window.
            this.SetChangedPreferences();
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        internal void SetChangedPreferences()
        {
            try
            {
                _log.LogDebug(">>SetChangedPreferences");
                // MaxValue marks a setup date that was never recorded. Passing Now and Now minus
                // one minute guarantees the two values differ, so the current time is always added
                // under AAINITIALSETUPDATE as DateTime.ToString text.
                if (HistoryRecordingOptions.InitialPrefSetupDate == DateTime.MaxValue)
                {
                    _log.LogDebug("SetChangedPreferences - Set InitialSetupDate date " + DateTime.Now.ToString());
                    AddChangedPreference(DateTime.Now, DateTime.Now.AddMinutes(-1), HistoryRecordingOptions.AAINITIALSETUPDATE);
                }

                // Combo boxes are compared by dictionary key against the stored option's ToString
                // text, so key strings must equal those names. A combo with no selection records
                // nothing.
                AddChangedPreference((this.cmbAASentHistoryType.SelectedItem as KeyValuePair<string, string>?)?.Key, HistoryRecordingOptions.AASentHistoryType.ToString(), HistoryRecordingOptions.AASENTHISTORYTYPE);
                // IsChecked.Value throws if a box is indeterminate. The catch then logs the error,
                // pairs added before that point remain, and OK still closes the dialog with true.
                AddChangedPreference(this.chkAASentHistoryIsPrivate.IsChecked.Value, HistoryRecordingOptions.AASentHistoryIsPrivate, HistoryRecordingOptions.AASENTHISTORYISPRIVATE);
                AddChangedPreference(this.chkAASentExcludeMyRecord.IsChecked.Value, HistoryRecordingOptions.AASentExcludeMyRecord, HistoryRecordingOptions.AASENTEXCLUDEMYRECORD);
                AddChangedPreference((this.cmbAARcvdHistoryType.SelectedItem as KeyValuePair<string, string>?)?.Key, HistoryRecordingOptions.AARcvdHistoryType.ToString(), HistoryRecordingOptions.AARCVDHISTORYTYPE);
                AddChangedPreference(this.chkAARcvdHistoryIsPrivate.IsChecked.Value, HistoryRecordingOptions.AARcvdHistoryIsPrivate, HistoryRecordingOptions.AARCVDHISTORYISPRIVATE);
                AddChangedPreference((this.cmbQAHistoryType.SelectedItem as KeyValuePair<string, string>?)?.Key, HistoryRecordingOptions.QAHistoryType.ToString(), HistoryRecordingOptions.QAHISTORYTYPE);
                AddChangedPreference(this.chkQAHistoryIsPrivate.IsChecked.Value, HistoryRecordingOptions.QAHistoryIsPrivate, HistoryRecordingOptions.QAHISTORYISPRIVATE);
                AddChangedPreference((this.cmbQAContactsToBeAttached.SelectedItem as KeyValuePair<string, string>?)?.Key, HistoryRecordingOptions.QAContactsToBeAttached.ToString(), HistoryRecordingOptions.QACONTACTSTOBEATTACHED);
                AddChangedPreference(this.chkQACreateMissingContacts.IsChecked.Value, HistoryRecordingOptions.QACreateMissingContacts, HistoryRecordingOptions.QACREATEMISSINGCONTACTS);
                AddChangedPreference(this.chkQAExcludeMyRecordForContacts.IsChecked.Value, HistoryRecordingOptions.QAExcludeMyRecordForContacts, HistoryRecordingOptions.QAEXCLUDEMYRECORDFORCONTACTS);
                // The meeting combo is saved under InvitationCreateActivity but compared against
                // AppointmentEditCreateOptions.
                AddChangedPreference((this.cmbAcceptedMeeting.SelectedItem as KeyValuePair<string, string>?)?.Key, HistoryRecordingOptions.AppointmentEditCreateOptions.ToString(), HistoryRecordingOptions.InvitationCreateActivity);
                _log.LogDebug("<<SetChangedPreferences");
            }
            catch (Exception ex)
            {
                _log.LogDebug($"SetChangedPreferences * !!! Exception: {ex.Message}");
            }
        }

        /// <summary>
        /// A null new value, as from a combo with no selection, records nothing; the recorded value
        /// is newValue.ToString().
        /// </summary>
        private void AddChangedPreference<T>(T newValue, T oldValue, string preferenceKey)
        {
            // For bool arguments T is bool, so the null test always passes and only Equals
            // decides. For example, chkQAHistoryIsPrivate checked while QAHistoryIsPrivate is
            // false adds the key with the text True.
            if (newValue != null && !newValue.Equals(oldValue))
                this.ChangedPreferences.Add(new KeyValuePair<string, string>(preferenceKey, newValue.ToString()));
        }
    }
}
