/*
 * Exercises the preference service's save against the server store held by the shared add-in
 * fixture, then checks that the recording options read the saved values. Each test builds per-user
 * keys through AddInFixture.UserKey and does all its work inside the fixture's Restoring, handed
 * the keys it changes. Save turns alternating name and value strings into change pairs, waits for
 * SetPreferences and returns its summary, grouped under EDITED, ADDED and FAILED. The options are
 * then read either after SetRecordingOptions or straight from the static HistoryRecordingOptions
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActOutlookAddIn.Services;
using Xunit;

namespace ActOutlookAddIn.Tests
{
    /// <summary>Change Preferences (the save and the options it feeds).</summary>
    [Collection("AddIn")]
    public class PreferenceTests
    {
        /// <summary>
        /// Injected by xUnit for the "AddIn" collection, so every test class in that collection
        /// shares one add-in and one server store.
        /// </summary>
        private readonly AddInFixture _addIn;

        public PreferenceTests(AddInFixture addIn)
        {
            _addIn = addIn;
        }

        /// <summary>
        /// Reads nameValues as name, value, name, value; with an odd count the last step reads past
        /// the end and throws IndexOutOfRangeException.
        /// </summary>
        private static Dictionary<string, List<KeyValuePair<string, string>>> Save(params string[] nameValues)
        {
            var changes = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < nameValues.Length; i += 2)
                changes.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
            // Result blocks until the save finishes, and a failed task surfaces as an
            // AggregateException.
            return ServiceContainer.Current.Get<IPreferenceService>().SetPreferences(changes).Result;
        }

        [Fact]
        public void SavedChangesAreSortedIntoEditedAddedAndFailedAndFeedTheOptions()
        {
            string sent = AddInFixture.UserKey("HISTORYOPTION");
            string isPrivate = AddInFixture.UserKey("HISTORYPRIVATE");
            string received = AddInFixture.UserKey("HISTORYINCOMINGOPTION");
            _addIn.Restoring(new[] { sent, isPrivate, received }, () =>
            {
                // The starting state picks each key's bucket: sent exists as None, isPrivate
                // exists as FALSE, and received is absent.
                _addIn.SetPreference(sent, "None");
                _addIn.SetPreference(isPrivate, "FALSE");
                _addIn.SetPreference(received, null);
                // Gone from the server after the add-in loaded it: the PUT answers 404.
                lock (_addIn.Server.Store)
                    _addIn.Server.Store["preferences"].RemoveAll(p => (string)p["name"] == isPrivate);

                // Traced: sent already existed, so it is EDITED; received was absent, so it is
                // ADDED; isPrivate is still known to the add-in but gone from the server, so its
                // PUT gets 404 and it is FAILED.
                var summary = Save(sent, "DateTimeSubjectMessage", received, "EmailAsAttachment", isPrivate, "TRUE");

                Assert.Equal(new[] { sent }, summary["EDITED"].Select(p => p.Key));
                Assert.Equal(new[] { received }, summary["ADDED"].Select(p => p.Key));
                Assert.Equal(new[] { isPrivate }, summary["FAILED"].Select(p => p.Key));
                Assert.Equal("DateTimeSubjectMessage", _addIn.StoredPreference(sent));
                Assert.Equal("EmailAsAttachment", _addIn.StoredPreference(received));
                // A failed change writes nothing, so the removed key stays absent.
                Assert.Null(_addIn.StoredPreference(isPrivate));

                // The ribbon reloads the options after the save.
                var service = ServiceContainer.Current.Get<IPreferenceService>();
                // SetRecordingOptions reloads the options from the service's preferences;
                // HistoryRecordOption is an int, so the enum is cast before comparing.
                service.SetRecordingOptions();
                Assert.Equal((int)HistoryRecordingOptions.HistoryEmailRecordingOption.DateTimeSubjectMessage, service.HistoryRecordOption);
                Assert.Equal(HistoryRecordingOptions.HistoryEmailRecordingOption.EmailAsAttachment, HistoryRecordingOptions.AARcvdHistoryType);
            });
        }

        /// <summary>
        /// The first save reports ADDED; the second must find the key as existing and edit it
        /// rather than add a second record, which the Single check on the store confirms.
        /// </summary>
        [Fact]
        public void AnOptionAddedCanBeEditedLaterInTheSameSession()
        {
            string received = AddInFixture.UserKey("HISTORYINCOMINGOPTION");
            _addIn.Restoring(new[] { received }, () =>
            {
                _addIn.SetPreference(received, null);
                Assert.True(Save(received, "None").ContainsKey("ADDED"));

                var summary = Save(received, "DateTimeSubject");

                Assert.Equal(new[] { received }, summary["EDITED"].Select(p => p.Key));
                Assert.Equal("DateTimeSubject", _addIn.StoredPreference(received));
                Assert.Single(_addIn.Stored("preferences"), p => (string)p["name"] == received);
            });
        }

        /// <summary>
        /// Rows set the value on the current user's key (USER-1), on another user's key (USER-2) or
        /// on neither (null). Values match case-insensitively ("emailasattachment" gives
        /// EmailAsAttachment) or by number ("2" gives DateTimeSubjectMessage, "3" gives All). The
        /// USER-2 row shows another user's value is ignored and the default is read.
        /// </summary>
        [Theory]
        [InlineData("HISTORYOPTION", "USER-1", "2", "DateTimeSubjectMessage")]
        [InlineData("HISTORYOPTION", "USER-1", "emailasattachment", "EmailAsAttachment")]
        [InlineData("HISTORYOPTION", null, null, "DateTimeSubject")]
        [InlineData("HISTORYOPTION", "USER-2", "None", "DateTimeSubject")]
        [InlineData("INVITATIONCREATEACTIVITY", null, null, "AutoCreate")]
        [InlineData("INVITATIONCREATEACTIVITY", "USER-1", "EditAndCreate", "EditAndCreate")]
        [InlineData("HISTORYATTACHCONTACTTYPE", null, null, "Invalid")]
        [InlineData("HISTORYATTACHCONTACTTYPE", "USER-1", "3", "All")]
        [InlineData("HISTORYPRIVATE", "USER-1", "true", "True")]
        [InlineData("HISTORYPRIVATE", null, null, "False")]
        public void OptionsReadTheUsersSavedValueOrTheDefault(string option, string user, string value, string expected)
        {
            string own = AddInFixture.UserKey(option);
            // Another user's key for the same option, so a value there must not leak into the
            // current user's reading.
            string other = $"USER-2_EMAIL/ACTEMAIL/{option}";
            _addIn.Restoring(new[] { own, other }, () =>
            {
                // Each key gets the row's value only when the row names its user; otherwise it is
                // set to null.
                _addIn.SetPreference(own, user == "USER-1" ? value : null);
                _addIn.SetPreference(other, user == "USER-2" ? value : null);

                object read;
                // The default branch covers HISTORYPRIVATE, the only other option in the rows.
                switch (option)
                {
                    case "HISTORYOPTION": read = HistoryRecordingOptions.AASentHistoryType; break;
                    case "INVITATIONCREATEACTIVITY": read = HistoryRecordingOptions.AppointmentEditCreateOptions; break;
                    case "HISTORYATTACHCONTACTTYPE": read = HistoryRecordingOptions.QAContactsToBeAttached; break;
                    default: read = HistoryRecordingOptions.AASentHistoryIsPrivate; break;
                }
                // Compared as text so enum and bool options share one check; a true bool prints as
                // "True".
                Assert.Equal(expected, read.ToString());
            });
        }
    }
}
