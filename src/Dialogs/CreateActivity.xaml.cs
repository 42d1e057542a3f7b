/*
 * Builds a dialog for entering a new activity, optionally seeded from an Outlook appointment: its
 * type, start and end date and time, all-day flag, alarm, regarding, location, details, privacy
 * and invitees. Each time combo holds 48 half-hour slots, so a slot index is the hour times two,
 * plus one for a half hour. The four change handlers use those indices to keep the end after the
 * start. While a handler writes to the opposite control it detaches that control's handler, so one
 * change does not set off another. A caller shows the window with ShowDialog and, on a true
 * result, reads the public properties, which parse the controls' current values.
 */
using Act.Outlook.WebAPI.Contracts;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ActOutlookAddIn.Services;
using Microsoft.Office.Interop.Outlook;
using System.ComponentModel;

namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateActivity.xaml
    /// </summary>
    public partial class CreateActivity : Window
    {
        /// <summary>
        /// Holds the collection given to LoadActivityTypes; the combo items are these same objects,
        /// so ChosenActivityType returns one of them.
        /// </summary>
        ICollection<ActivityType> activityTypes;

        /// <summary>
        /// Chains to the other constructor first, so the combos are already filled and the change
        /// handlers attached; every assignment below can fire those handlers. The end values are
        /// written after the start values, so they replace whatever end the start handlers derived.
        /// </summary>
        public CreateActivity(ICollection<ActivityType> actTypes, string regarding, string details, List<Contact> invitees, AppointmentItem item) : this(actTypes, regarding, details, invitees)
        {
            DateTime StartDate = item.Start;
            DateTime EndDate = item.End;
            bool AllDayEvent = item.AllDayEvent;
            this.location.Text = item.Location; 

            startDate.SelectedDate = StartDate.Date;
            // Slot index for a time on the hour or half hour: 14:30 gives 14 * 2 + 1 = 29, and
            // 09:00 gives 18.
            int startTimeIndex = StartDate.Hour * 2;
            if (StartDate.Minute == 0 || StartDate.Minute == 30)
            {
                int earlyLaterIndex = StartDate.Minute > 29 ? 1 : 0;
                startTimeCombo.SelectedIndex = startTimeIndex + earlyLaterIndex;
            }
            else
            {
                // A time off the half-hour grid, such as 09:15, has no slot, so the
                // culture-formatted text goes into the combo instead; StartDateTime later parses
                // that text back.
                startTimeCombo.Text = StartDate.ToShortTimeString();
            }

            endDate.SelectedDate = EndDate.Date;
            // Same slot arithmetic as for the start: an end at 16:00 gives index 32.
            int endTimeIndex = EndDate.Hour * 2;
            if (EndDate.Minute == 0 || EndDate.Minute == 30)
            {
                int earlyLaterIndex = EndDate.Minute > 29 ? 1 : 0;
                endTimeCombo.SelectedIndex = endTimeIndex + earlyLaterIndex;
            }
            else
            {
                endTimeCombo.Text = EndDate.ToShortTimeString();
            }
            allDayCheck.IsChecked = AllDayEvent;
        }

        /// <summary>
        /// Current invitees; null or empty means none. Set from the caller, replaced by
        /// ChooseAttendees and read by SetInvitees and ActivityFamily.
        /// </summary>
        List<Contact> Invitees = null;
        public CreateActivity(ICollection<ActivityType> actTypes, string regarding, string details, List<Contact> invitees)
        {
            // Must run first, because the calls below fill and read controls that it creates.
            InitializeComponent();
            LoadActivityTypes(actTypes);
            LoadTimes(startTimeCombo);
            LoadTimes(endTimeCombo);

            // The handlers are attached before the defaults below are assigned, so setting today's
            // date and the current hour already runs the syncing logic.
            startDate.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(StartDate_SelectedDateChanged);
            endDate.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(EndDate_SelectedDateChanged);
            startTimeCombo.SelectionChanged += new SelectionChangedEventHandler(StartTimeCombo_SelectionChanged);
            endTimeCombo.SelectionChanged += new SelectionChangedEventHandler(EndTimeCombo_SelectionChanged);

            startDate.SelectedDate = DateTime.Today;
            // Only whole hours are used and the minutes are dropped. At 15:40 the index is 30
            // (15:00), and StartTimeCombo_SelectionChanged then sets the end to 32 (16:00). At
            // 23:xx the index is 46, and the end moves to 00:30 on the next day.
            int startTimeIndex = DateTime.Now.Hour * 2;
            startTimeCombo.SelectedIndex = startTimeIndex;

            this.regarding.Text = regarding;
            this.details.Text = details;
            Invitees = invitees;
            // The list control is filled only when the caller passed at least one contact.
            if (Invitees != null && Invitees.Count > 0)
                SetInvitees();
            // Runs after the controls exist and replaces their designer texts with resource
            // strings for the current UI culture.
            LocalizeStrings();
        }

        /// <summary>
        /// AlarmMinutes reads each alarm item's Tag rather than the text set here, so translated
        /// labels do not change the minutes.
        /// </summary>
        private void LocalizeStrings()
        {
            creationTitle.Content = Properties.Resources.CreateActivity_creationTitle;
            typeLabel.Content = Properties.Resources.CreateActivity_typeLabel;
            startDateLabel.Content = Properties.Resources.CreateActivity_startDateLabel;
            startTimeLabel.Content = Properties.Resources.CreateActivity_startTimeLabel;
            NoneItem.Content = Properties.Resources.CreateActivity_NoneItem;
            _5MinutesItem.Content = Properties.Resources.CreateActivity_5MinutesItem;
            _10MinutesItem.Content = Properties.Resources.CreateActivity_10MinutesItem;
            _15MinutesItem.Content = Properties.Resources.CreateActivity_15MinutesItem;
            _30MinutesItem.Content = Properties.Resources.CreateActivity_30MinutesItem;
            _45MinutesItem.Content = Properties.Resources.CreateActivity_45MinutesItem;
            _1HourItem.Content = Properties.Resources.CreateActivity_1HourItem;
            _2HourItem.Content = Properties.Resources.CreateActivity_2HourItem;
            _3HourItem.Content = Properties.Resources.CreateActivity_3HourItem;
            _8HourItem.Content = Properties.Resources.CreateActivity_8HourItem;
            _1DayItem.Content = Properties.Resources.CreateActivity_1DayItem;
            _5DaysItem.Content = Properties.Resources.CreateActivity_5DaysItem;
            _30daysItem.Content = Properties.Resources.CreateActivity_30daysItem;
            endDateLabel.Content = Properties.Resources.CreateActivity_endDateLabel;
            endTimeLabel.Content = Properties.Resources.CreateActivity_endTimeLabel;
            allDayCheck.Content = Properties.Resources.CreateActivity_allDayCheck;
            attendeesTab.Header = Properties.Resources.CreateActivity_attendeesTabLabel;
            regardingLabel.Content = Properties.Resources.CreateActivity_regardingLabel;
            locationLabel.Content = Properties.Resources.CreateActivity_locationLabel;
            detailsTab.Header = Properties.Resources.CreateActivity_detailsLabel;
            // The Private and Cancel labels reuse the AttachContacts resource entries.
            privateCheck.Content = Properties.Resources.AttachContacts_chkPrivate;
            cancelButton.Content = Properties.Resources.AttachContacts_btnCancel;
            addButton.Content = Properties.Resources.CreateActivity_addButton;
            alertLabel.Content = Properties.Resources.CreateActivity_alarmLabel;
            AddInvitees.Content = Properties.Resources.CreateActivity_AddAttendeesLabel;
        }

        public bool? ShowDialog(bool doInterop)
        {
            // Sets the current process's main window handle as the owner of this WPF window, so
            // the modal dialog opens tied to that native window.
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            helper.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            return ShowDialog();
        }

        /// <summary>
        /// Keeps the end date in step when the start date was changed.
        /// </summary>
        private void StartDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // Detached so that this write to the end date does not run EndDate_SelectedDateChanged
            // and move the start back.
            endDate.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(EndDate_SelectedDateChanged);
            // A start slot later than the end slot means the end falls on the next day. For
            // example, a start of 22:00 (44) with an end of 01:00 (2) puts the end one day after
            // the new start date.
            if (startTimeCombo.SelectedIndex > endTimeCombo.SelectedIndex)
            {
                endDate.SelectedDate = startDate.SelectedDate.Value.AddDays(1);
            }
            else
            {
                endDate.SelectedDate = startDate.SelectedDate;
            }
            endDate.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(EndDate_SelectedDateChanged);
        }

        /// <summary>
        /// Keeps the start date in step when the end date was moved onto or before it.
        /// </summary>
        private void EndDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // An end on a later day than the start leaves the start where it is.
            if (endDate.SelectedDate > startDate.SelectedDate) return;
            // Detached so that moving the start date does not run StartDate_SelectedDateChanged
            // and move the end again.
            startDate.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(StartDate_SelectedDateChanged);
            // An end slot earlier than the start slot means the start belongs to the day before.
            // For example, an end of 01:00 (2) with a start of 22:00 (44) puts the start one day
            // before the end date.
            if (endTimeCombo.SelectedIndex < startTimeCombo.SelectedIndex)
            {
                startDate.SelectedDate = endDate.SelectedDate.Value.AddDays(-1);
            }
            else
            {
                startDate.SelectedDate = endDate.SelectedDate;
            }
            startDate.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(StartDate_SelectedDateChanged);
        }

        /// <summary>
        /// Minutes before the activity at which to alert, parsed from the selected item's Tag.
        /// Returns 0 when nothing is selected, when the item is not a ComboBoxItem, or when it has
        /// no Tag.
        /// </summary>
        public int AlarmMinutes
        {
            get
            {
                int alarmMinutes = 0;
                if (alertCombo != null && alertCombo.SelectedItem != null)
                {
                    ComboBoxItem item = alertCombo.SelectedItem as ComboBoxItem;
                    if (item != null && item.Tag != null)
                    {
                        string strMins = item.Tag.ToString();
                        alarmMinutes = Convert.ToInt32(strMins);
                    }
                }
                return alarmMinutes;
            }
        }

        private void LoadActivityTypes(ICollection<ActivityType> atypes)
        {
            activityTypes = atypes;
            IEnumerator<ActivityType> e = activityTypes.GetEnumerator();
            while (e.MoveNext())
            {
                typeCombo.Items.Add(e.Current);
            }
            // Selects the second type, index 1, rather than the first.
            typeCombo.SelectedIndex = 1;
        }

        /// <summary>
        /// load times for start and end time combos every 30 minutes.
        /// </summary>
        private void LoadTimes(ComboBox cbox)
        {
            if (cbox != null)
            {
                // A fixed day is used only to step through 24 hours from midnight; its date part
                // never reaches the items. This yields 48 entries, 00:00 through 23:30.
                DateTime start = new DateTime(2025, 01, 15, 00, 00, 00);
                DateTime end = new DateTime(2025, 01, 16, 00, 00, 00);
                string strTime = string.Empty;

                while (start < end)
                {
                    // Uses the current culture's short time format, which StartDateTime and
                    // EndDateTime parse back with the same culture.
                    strTime = start.ToShortTimeString();
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = strTime;
                    // Every character of the culture-formatted time that is not a letter or digit
                    // becomes an underscore, giving names such as "startTimeCombo_2_30_PM".
                    item.Name = cbox.Name + "_" + new string(strTime.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
                    cbox.Items.Add(item);
                    start = start.AddMinutes(30);
                }
            }
        }

        /// <summary>
        /// Get start date.
        /// </summary>
        public DateTime? StartDateTime
        {
            // Combines the picked date, or today if none is picked, with the time parsed from the
            // combo text. Empty text leaves the time at midnight, and text that cannot be parsed
            // makes the result null. For example, a picked date with text parsed as 14:30 yields
            // that date at 14:30.
            get
            {
                DateTime? sdate = null;

                if (startDate.SelectedDate.HasValue)
                {
                    sdate = startDate.SelectedDate;
                }
                else
                {
                    sdate = DateTime.Today;
                }
                string selectedTime = startTimeCombo.Text;

                if (selectedTime != string.Empty)
                {
                    try
                    {
                        DateTime time;
                        bool success = DateTime.TryParse(selectedTime, out time);
                        if (!success)
                        {
                            sdate = null;
                        }
                        else
                        {
                            // Only TimeOfDay is taken from the parsed value, so any date that
                            // TryParse fills in is dropped.
                            sdate = sdate.Value.Add(time.TimeOfDay);
                        }
                    }
                    catch (System.Exception)
                    {
                        sdate = null;
                    }
                }
                return sdate;
            }
        }

        /// <summary>
        /// Get end date.
        /// </summary>
        public DateTime? EndDateTime
        {
            // Works like StartDateTime, but on the end picker and the end combo.
            get
            {
                DateTime? edate = null;

                if (endDate.SelectedDate.HasValue)
                {
                    edate = endDate.SelectedDate;
                }
                else
                {
                    edate = DateTime.Today;
                }
                string selectedTime = endTimeCombo.Text;

                if (selectedTime != string.Empty)
                {
                    try
                    {
                        DateTime time;
                        bool success = DateTime.TryParse(selectedTime, out time);
                        if (!success)
                        {
                            edate = null;
                        }
                        else
                        {
                            edate = edate.Value.Add(time.TimeOfDay);
                        }
                    }
                    catch (System.Exception)
                    {
                        edate = null;
                    }
                }
                return edate;
            }
        }

        /// <summary>
        /// Changes the start time combo selected item to keep it before the end time.
        /// Moves the start date back a day if needed.
        /// </summary>
        private void EndTimeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An end at midnight (index 0) puts the start on the previous day at 23:00, index
            // Count - 2 = 46, unless the end is already on a later day than the start.
            if (endTimeCombo.SelectedIndex == 0 && !(endDate.SelectedDate > startDate.SelectedDate))
            {
                // The start date handler is detached so that pulling the start back a day does not
                // reset the end date.
                startDate.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(StartDate_SelectedDateChanged);
                startDate.SelectedDate = endDate.SelectedDate.Value.AddDays(-1);
                startDate.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(StartDate_SelectedDateChanged);

                startTimeCombo.SelectionChanged -= new SelectionChangedEventHandler(StartTimeCombo_SelectionChanged);
                startTimeCombo.SelectedIndex = startTimeCombo.Items.Count - 2;
                startTimeCombo.SelectionChanged += new SelectionChangedEventHandler(StartTimeCombo_SelectionChanged);
            }
            else if (endTimeCombo.SelectedIndex == -1)
            {
                return;
            }
            else if (startDate.SelectedDate == endDate.SelectedDate)
            {
                // On the same day, an end not after the start pulls the start two slots, one hour,
                // earlier, but no earlier than midnight.
                if (startTimeCombo.SelectedIndex >= endTimeCombo.SelectedIndex)
                {
                    startTimeCombo.SelectionChanged -= new SelectionChangedEventHandler(StartTimeCombo_SelectionChanged);
                    // For example, moving the end to 10:00 (20) while the start is 10:30 (21) sets
                    // the start to 18 (09:00). An end of 00:30 (1) gives max(-1, 0) = 0.
                    startTimeCombo.SelectedIndex = Math.Max(endTimeCombo.SelectedIndex - 2, 0);
                    startTimeCombo.SelectionChanged += new SelectionChangedEventHandler(StartTimeCombo_SelectionChanged);
                }
            }
        }

        /// <summary>
        /// Changes the end time combo selected item to keep it after the start time.
        /// Also adds a new day to end date if needed.
        /// </summary>
        private void StartTimeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Slots up to 45 (22:30) leave room for an end two slots later on the same day. For
            // example, a start of 14:00 (28) with an end at or before it moves the end to 30
            // (15:00), but only when both dates match.
            if (startTimeCombo.SelectedIndex + 2 < endTimeCombo.Items.Count)
            {
                if (startDate.SelectedDate == endDate.SelectedDate)
                {
                    if (startTimeCombo.SelectedIndex >= endTimeCombo.SelectedIndex)
                    {
                        endTimeCombo.SelectionChanged -= new SelectionChangedEventHandler(EndTimeCombo_SelectionChanged);
                        endTimeCombo.SelectedIndex = startTimeCombo.SelectedIndex + 2;
                        endTimeCombo.SelectionChanged += new SelectionChangedEventHandler(EndTimeCombo_SelectionChanged);
                    }
                }
            }
            else if (startTimeCombo.SelectedIndex == -1)
            {
                return;
            }
            else
            {
                // A start of 23:00 or 23:30 moves the end to 00:30 on the following day. That day
                // is counted from the start date.
                endDate.SelectedDateChanged -= new EventHandler<SelectionChangedEventArgs>(EndDate_SelectedDateChanged);
                // The end date is counted from the start date, not from the current end date.
                endDate.SelectedDate = startDate.SelectedDate.Value.AddDays(1);
                endDate.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(EndDate_SelectedDateChanged);

                endTimeCombo.SelectionChanged -= new SelectionChangedEventHandler(EndTimeCombo_SelectionChanged);
                endTimeCombo.SelectedIndex = 1;
                endTimeCombo.SelectionChanged += new SelectionChangedEventHandler(EndTimeCombo_SelectionChanged);
            }
        }

        /// <summary>
        /// Get event location text from textbox.
        /// </summary>
        public string Location
        {
            get
            {
                return location.Text;
            }
        }

        /// <summary>
        /// Get if the activity is private.
        /// </summary>
        public bool Private
        {
            // An unset, null check state counts as not private.
            get { return privateCheck.IsChecked.HasValue ? privateCheck.IsChecked.Value : false; }
        }

        /// <summary>
        /// Get the chosen activity type.
        /// </summary>
        public ActivityType ChosenActivityType
        {
            get
            {
                // Null when nothing is selected or the selection is not an ActivityType.
                return typeCombo.SelectedItem as ActivityType;
            }
        }

        /// <summary>
        /// Get regarding text from textbox.
        /// </summary>
        public string Regarding
        {
            get
            {
                return regarding.Text;
            }
        }

        /// <summary>
        /// Get details text from textbox.
        /// </summary>
        public string Details
        {
            get
            {
                return details.Text;
            }
        }

        /// <summary>
        /// Show dialog for selecting users or groups to invite.
        /// </summary>
        public void ChooseAttendees(object sender, EventArgs ea)
        {
            // The API client and logger come from the shared service container and are passed to
            // the address book's view model.
            var apiClient = ServiceContainer.Current.Get<Act.Outlook.WebAPI.Repository.IApiClient>();
            var logger = ServiceContainer.Current.Get<Act.Outlook.WebAPI.ILogSupport>();
            ActAddressBookViewModel vm = new ActAddressBookViewModel(apiClient, logger);
            ActAddressBook dlg = new ActAddressBook(vm);
            dlg.Owner = this;
            // Current invitees are preselected, so the address book opens with them.
            if (Invitees != null && Invitees.Count > 0)
            {
                foreach (Contact c in Invitees)
                {
                    vm.Selected.Add(c);
                }
            }

            dlg.ShowDialog();
            // The dialog's result is not checked. A null or empty selection after it closes keeps
            // the previous invitees, so clearing every attendee there does not empty this list.
            if ((vm.Selected == null) || (vm.Selected.Count == 0))
                return;
            BindingList<Contact> attendees = vm.Selected;
            if (attendees != null)
            {
                // ToList copies the selection, so Invitees no longer shares the view model's
                // BindingList.
                Invitees = attendees.ToList();
                SetInvitees();
            }
        }

        private void SetInvitees()
        {
            // Clears the list first, so repeated calls replace the entries instead of appending to
            // them; AddActivityClick relies on this list's count.
            InviteesList.Items.Clear();
            foreach (Contact c in Invitees)
            {
                InviteesList.Items.Add(c);
            }
        }

        /// <summary>
        /// Get activity family based on selection from attendees by user.
        /// </summary>
        public List<EmbeddedActivityContact> ActivityFamily
        {
            get
            {
                // Builds a fresh list on each read, copying each invitee's full name and id. The
                // result is empty, not null, when there are no invitees.
                List<EmbeddedActivityContact> family = new List<EmbeddedActivityContact>();
                if (Invitees == null || !(Invitees.Count > 0))
                    return family;
                foreach (Contact c in Invitees)
                {
                    EmbeddedActivityContact activityContact = new EmbeddedActivityContact()
                    {
                        DisplayName = c.FullName,
                        Id = c.Id
                    };
                    family.Add(activityContact);
                }
                return family;
            }
        }

        public void CancelClick(object sender, EventArgs ea)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return false.
            DialogResult = false;
        }

        /// <summary>
        /// Add the new activity only if user has selected at least one invitee.
        /// </summary>
        public void AddActivityClick(object sender, EventArgs ea)
        {
            // Checks the displayed list, which SetInvitees keeps equal to Invitees. Without an
            // invitee, a message is shown and the dialog stays open.
            if (InviteesList.Items.Count > 0)
            {
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(Properties.Resources.NoContactsSelectedMsg);
            }
        }
    }
}
