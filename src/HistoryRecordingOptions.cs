/*
 * Reads the signed-in user's history-recording preferences from the preference service and
 * converts them to enums, booleans and a date. Each key property joins the uppercased current user
 * id to a fixed path, except the two admin keys, which are the same for all users. Each typed
 * property passes its key to one of the private As* readers. The readers look the key up afresh on
 * every access, fall back to a default when it is missing, and most of them log rather than throw
 * on failure. No preference value is cached, so results follow the current user and the stored
 * values.
 */
namespace ActOutlookAddIn
{
    using Act.Outlook.WebAPI;

    using ActOutlookAddIn.Services;

    using System;
    using System.Runtime.CompilerServices;

    public partial class HistoryRecordingOptions
    {
        public const string LogSource = nameof(HistoryRecordingOptions);

        /// <summary>
        /// Resolved once when the class is first used, so the service container must already hold a
        /// log service by then.
        /// </summary>
        static ILogSupport _log = ServiceContainer.Current.Get<ILogSupport>();

        /// <summary>
        /// Get the current user id from the user service
        /// </summary>
        static string CurrentUserId
        {
            // Example: an id of "ab12" gives "AB12", so key names do not depend on the id's case;
            // a null or empty id gives an empty string, and keys then start with a bare
            // underscore, as in "_EMAIL/ACTEMAIL/HISTORYOPTION".
            get
            {
                IUserService userService = ServiceContainer.Current.Get<IUserService>();

                string currentUserId = userService.CurrentUserInfo.Id;
               
                if (!string.IsNullOrEmpty(currentUserId))
                {
                    return currentUserId.ToUpper();
                }

                _log.LogDebug("CurrentUserId Accessed while null or empty.");

                return string.Empty;
            }
        }

        #region Email Settings 
        /// <summary>
        /// Options for recording history for outbound messages.
        /// </summary>
        public static string AASENTHISTORYTYPE => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/HISTORYOPTION";

        /// <summary>
        /// Expression-bodied, so each read rebuilds the key from the current user id; id "ab12"
        /// gives "AB12_EMAIL/ACTEMAIL/HISTORYPRIVATE".
        /// </summary>
        public static string AASENTHISTORYISPRIVATE => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/HISTORYPRIVATE";

        /// <summary>
        /// No user prefix, so every user reads this same admin key.
        /// </summary>
        public static string ADMINALLOWATTACHHISTORYUSERS => "ALLOW_USER_EMAIL_ATTACHMENTS";


        ///Bug#8547 Outlook History Admin Settings Changes
        public static string ADMINALLOWEMAILATTACH => "ALLOW_EMAIL_ATTACHMENTS";

        public static string AASENTEXCLUDEMYRECORD => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/HISTORYSENDEXCLUDEMYRECORD";

        public static string AARCVDHISTORYTYPE => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/HISTORYINCOMINGOPTION";

        public static string AARCVDHISTORYISPRIVATE => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/HISTORYRECEIVEPRIVATE";
        #endregion

        public static string AAINITIALSETUPDATE => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/INITIALOUTLOOKSETUPDATE";
        public static string QAHISTORYTYPE => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHOPTION";
        /// <summary>
        /// Admin flags go through AsBool like the user flags, so a missing admin setting reads as
        /// false.
        /// </summary>
        public static bool AdminAllowAttachUsers => AsBool(HistoryRecordingOptions.ADMINALLOWATTACHHISTORYUSERS);
        public static bool AdminAllowEmailAttachments => AsBool(HistoryRecordingOptions.ADMINALLOWEMAILATTACH);

        public static string QAHISTORYISPRIVATE => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHPRIVATE";

        public static string QACONTACTSTOBEATTACHED => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHCONTACTTYPE";

        public static string QACREATEMISSINGCONTACTS => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHCREATECONTACTS";

        public static string QAEXCLUDEMYRECORDFORCONTACTS => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/HISTORYATTACHADDMYRECORD";


        public static string InvitationCreateActivity => $"{HistoryRecordingOptions.CurrentUserId}_EMAIL/ACTEMAIL/INVITATIONCREATEACTIVITY";

        /// <summary>
        /// Gives AutoCreate when the preference is missing, since the default string "1" parses to
        /// it; a stored value that does not parse gives None.
        /// </summary>
        public static HistoryRecordingOptions.AppointmentEditCreateOption AppointmentEditCreateOptions
        {
            get
            {
                return HistoryRecordingOptions.AsActivityRecordOptions(InvitationCreateActivity);
            }
        }

        public static HistoryRecordingOptions.HistoryEmailRecordingOption AASentHistoryType
        {
            get
            {
                // When the key is missing, the default comes from the API configuration's record
                // history type, as AsHistoryEmailRecordingOption does for every history type.
                return HistoryRecordingOptions.AsHistoryEmailRecordingOption(HistoryRecordingOptions.AASENTHISTORYTYPE);
            }
        }

        public static bool AASentHistoryIsPrivate
        {
            get
            {
                return HistoryRecordingOptions.AsBool(HistoryRecordingOptions.AASENTHISTORYISPRIVATE);
            }
        }

        public static bool AASentExcludeMyRecord
        {
            get
            {
                return HistoryRecordingOptions.AsBool(HistoryRecordingOptions.AASENTEXCLUDEMYRECORD);
            }
        }

        public static HistoryRecordingOptions.HistoryEmailRecordingOption AARcvdHistoryType
        {
            get
            {
                return HistoryRecordingOptions.AsHistoryEmailRecordingOption(HistoryRecordingOptions.AARCVDHISTORYTYPE);
            }
        }

        public static bool AARcvdHistoryIsPrivate
        {
            get
            {
                return HistoryRecordingOptions.AsBool(HistoryRecordingOptions.AARCVDHISTORYISPRIVATE);
            }
        }

        public static DateTime InitialPrefSetupDate
        {
            get
            {
                // DateTime.MaxValue when no date is stored, and DateTime.MinValue when the stored
                // text does not parse.
                return HistoryRecordingOptions.AsHistoryPrefsInitialDate(HistoryRecordingOptions.AAINITIALSETUPDATE);
            }
        }

        public static HistoryRecordingOptions.HistoryEmailRecordingOption QAHistoryType
        {
            get
            {
                // Read with the same default and parse rules as AASentHistoryType.
                return HistoryRecordingOptions.AsHistoryEmailRecordingOption(HistoryRecordingOptions.QAHISTORYTYPE);
            }
        }

        public static bool QAHistoryIsPrivate
        {
            get
            {
                return HistoryRecordingOptions.AsBool(HistoryRecordingOptions.QAHISTORYISPRIVATE);
            }
        }

        public static HistoryRecordingOptions.HistoryContactsOption QAContactsToBeAttached
        {
            get
            {
                // Invalid when the key is missing, and From when the stored text does not parse.
                return HistoryRecordingOptions.AsHistoryContactsOption(HistoryRecordingOptions.QACONTACTSTOBEATTACHED);
            }
        }

        public static bool QACreateMissingContacts
        {
            get
            {
                return HistoryRecordingOptions.AsBool(HistoryRecordingOptions.QACREATEMISSINGCONTACTS);
            }
        }

        public static bool QAExcludeMyRecordForContacts
        {
            get
            {
                return HistoryRecordingOptions.AsBool(HistoryRecordingOptions.QAEXCLUDEMYRECORDFORCONTACTS);
            }
        }

        /// <summary>
        /// Read afresh on every call, so the date follows the signed-in user and the stored
        /// preference.
        /// </summary>
        private static DateTime AsHistoryPrefsInitialDate(string optionKey)
        {
            IPreferenceService prefs = ServiceContainer.Current.Get<IPreferenceService>();

            _log.LogDebug($"AsHistoryPrefsInitialDate * {optionKey}");

            // MaxValue marks "never stored".
            DateTime prefsInitialDate = DateTime.MaxValue;

            // Any exception while reading the stored value is logged and leaves the MaxValue
            // marker in place.
            try
            {
                if (prefs.Preferences.ContainsKey(HistoryRecordingOptions.AAINITIALSETUPDATE))
                {
                    // A failed parse gives DateTime.MinValue.
                    DateTime.TryParse(prefs.Preferences[optionKey].Value.ToString(), out prefsInitialDate);
                }
            }
            catch (Exception ex)
            {
                _log.LogDebug($"AsHistoryPrefsInitialDate * failed {ex.Message}");
            }


            return prefsInitialDate;
        }

        private static HistoryRecordingOptions.AppointmentEditCreateOption AsActivityRecordOptions(string optionKey)
        {
            _log.BeginMethod(nameof(AsActivityRecordOptions));

            // This reader has no try block, unlike the others, so an exception from the preference
            // service reaches the caller.
            IPreferenceService prefs = ServiceContainer.Current.Get<IPreferenceService>();

            // This start value never survives, because Enum.TryParse below always overwrites it,
            // either with the parsed member or with None (0) on failure.
            HistoryRecordingOptions.AppointmentEditCreateOption result = HistoryRecordingOptions.AppointmentEditCreateOption.EditAndCreate;

            string optionValue = "1";

            if (prefs.Preferences.ContainsKey(optionKey))
            {
                optionValue = prefs.Preferences[optionKey].Value.ToString();
            }

            // Case-insensitive and accepts names or numbers, so stored "editandcreate" and "2"
            // both give EditAndCreate.
            Enum.TryParse<HistoryRecordingOptions.AppointmentEditCreateOption>(optionValue, true, out result);

            _log.EndMethod(nameof(AsActivityRecordOptions));

            return result;
        }

        private static HistoryRecordingOptions.HistoryEmailRecordingOption AsHistoryEmailRecordingOption(string optionKey)
        {
            IPreferenceService prefs = ServiceContainer.Current.Get<IPreferenceService>();

            _log.LogDebug($"AsHistoryEmailRecordingOption * {optionKey}");

            // Stays Invalid only when an exception is thrown before TryParse runs; a failed parse
            // gives None (0) instead.
            HistoryRecordingOptions.HistoryEmailRecordingOption result = HistoryRecordingOptions.HistoryEmailRecordingOption.Invalid;

            try
            {
                // Default for a missing key, taken from the API configuration.
                string optionValue = AddinAPIHelper.ApiConfiguration.ActDefaultRecordHistoryType;

                if (prefs.Preferences.ContainsKey(optionKey))
                {
                    optionValue = prefs.Preferences[optionKey].Value.ToString();
                }

                // Example: stored "3" or "emailasattachment" gives EmailAsAttachment, while "x"
                // gives None; a numeric string outside the members, such as "9", still parses to
                // that number.
                Enum.TryParse<HistoryRecordingOptions.HistoryEmailRecordingOption>(optionValue, true, out result);

                _log.LogDebug($"AsHistoryEmailRecordingOption * result {result.ToString()}");
            }
            catch (Exception ex)
            {
                _log.LogDebug($"AsHistoryEmailRecordingOption * failed {ex.Message}");
            }

            return result;
        }

        private static HistoryRecordingOptions.HistoryContactsOption AsHistoryContactsOption(string optionKey)
        {
            IPreferenceService prefs = ServiceContainer.Current.Get<IPreferenceService>();

            _log.LogDebug($"AsHistoryContactsOption * {optionKey}");

            // Returned when the key is missing or reading throws; unlike the email reader, this
            // one has no configured default.
            HistoryRecordingOptions.HistoryContactsOption result = HistoryRecordingOptions.HistoryContactsOption.Invalid;

            try
            {
                if (prefs.Preferences.ContainsKey(optionKey))
                {
                    string optionValue = prefs.Preferences[optionKey].Value.ToString();

                    // A value that does not parse gives From (0), because TryParse resets result
                    // to the enum's default.
                    Enum.TryParse<HistoryRecordingOptions.HistoryContactsOption>(optionValue, true, out result);
                }

                _log.LogDebug($"AsHistoryContactsOption * result {result.ToString()}");
            }
            catch (Exception ex)
            {
                _log.LogDebug($"AsHistoryContactsOption * failed {ex.Message}");
            }

            return result;
        }

        private static bool AsBool(string optionKey)
        {
            _log.LogDebug($"AsBool * {optionKey}");

            IPreferenceService prefs = ServiceContainer.Current.Get<IPreferenceService>();
            // False when the key is missing or reading throws.
            bool bResult = false;

            try
            {
                if (prefs.Preferences.ContainsKey(optionKey))
                {
                    string optionValue = prefs.Preferences[optionKey].Value.ToString();

                    // Case-insensitive match, so "True" and "TRUE" give true; any other text,
                    // including "1" or "yes", gives false.
                    bResult = optionValue.ToUpper() == "TRUE";
                }

                _log.LogDebug($"AsBool * result {bResult.ToString().ToUpper()}");
            }
            catch (Exception ex)
            {
                _log.LogDebug($"AsBool * failed {ex.Message}");
            }

            return bResult;
        }
    }
}
