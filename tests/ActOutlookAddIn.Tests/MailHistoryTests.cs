/*
 * Checks how the add-in turns sent and received mail into histories on the fixture's server. Sent
 * mail goes into Sent Items without ItemAdd. It is then recorded by reflection, which calls the
 * private AddSentEmailToHistory on the add-in's private outlookApplicationWrapper field. Received
 * mail goes into the Inbox and is reported through NewMailEx, ItemAdd or both. Since that
 * recording runs on the thread pool, the tests poll the store with WaitFor. Preferences apply only
 * inside each WithPreferences call, and histories are found by their regarding subject, which a
 * GUID makes unique.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook.StandIn;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ActOutlookAddIn.Tests
{
    /// <summary>Sent mail recorded as history; received mail recorded as history.</summary>
    [Collection("AddIn")]
    public class MailHistoryTests
    {
        private const string Jo = "jo@home.example.org";           // c-jo by its second email field
        private const string Kim = "kim.ames@harbor.example.com";  // c-kim
        private const string Ben = "ben.cole@example.com";         // c-ben, a user
        private readonly AddInFixture _addIn;

        public MailHistoryTests(AddInFixture addIn)
        {
            _addIn = addIn;
        }

        #region Sent mail

        [Fact]
        public void SentMailRecordsOneHistoryOnTheRecipientsThatMatchContacts()
        {
            // Only one of the two To addresses matches a contact. The other adds no id to the
            // history.
            var mail = SentMail(Jo, "nobody@nowhere.example.net");
            mail.CC = Kim;
            // The cid image is expected to be stripped from the details, leaving only the
            // paragraph.
            mail.HTMLBody = "<p>Hello<img src=\"cid:logo\"></p>";
            _addIn.WithPreferences(() =>
            {
                var data = RecordSent(mail);

                var history = Assert.Single(_addIn.HistoriesRegarding(mail.Subject));
                // The sent history has type 16 and starts at the SentOn value that MailItemData
                // copied.
                Assert.Equal(16, (int)history["historyTypeID"]);
                // Compared as DateTimeOffset, so the instant must match, not the text form of the
                // time.
                Assert.Equal(new DateTimeOffset(data.SentOn), DateTimeOffset.Parse((string)history["startTime"]));
                // Sorted ids: c-jo comes from the To line and c-kim from CC.
                Assert.Equal(new[] { "c-jo", "c-kim" }, ContactIds(history));
                // Private because HISTORYPRIVATE is TRUE for this call.
                Assert.True((bool)history["isPrivate"]);
                Assert.Equal("<p>Hello</p>", (string)history["details"]);
            }, (AddInFixture.UserKey("HISTORYPRIVATE"), "TRUE"), (AddInFixture.UserKey("HISTORYOPTION"), "DateTimeSubjectMessage"));
        }

        /// <summary>Users are dropped unless the admin allows them; my own record is left out when the option says so.</summary>
        [Theory]
        [InlineData("FALSE", "FALSE", new[] { "c-jo" })]
        [InlineData("TRUE", "FALSE", new[] { "c-ann", "c-ben", "c-jo" })]
        [InlineData("TRUE", "TRUE", new[] { "c-ben", "c-jo" })]
        public void SentMailHistoryKeepsUsersAndMyRecordAsTheOptionsSay(string allowUsers, string excludeMyRecord, string[] expected)
        {
            // Besides c-jo, the recipients are the user c-ben and the current user's own address.
            // The rows show that this address resolves to c-ann.
            var mail = SentMail(Jo, Ben, AddInFixture.UserEmail);
            _addIn.WithPreferences(() =>
            {
                RecordSent(mail);

                var history = Assert.Single(_addIn.HistoriesRegarding(mail.Subject));
                // With users allowed, both c-ann and c-ben stay. Excluding my record then drops
                // only c-ann.
                Assert.Equal(expected, ContactIds(history));
            }, ("ALLOW_USER_EMAIL_ATTACHMENTS", allowUsers), (AddInFixture.UserKey("HISTORYSENDEXCLUDEMYRECORD"), excludeMyRecord));
        }

        [Theory]
        [InlineData("TRUE", true)]
        [InlineData("FALSE", false)]
        public void EmailAsAttachmentUploadsTheSavedMailOnlyWhereTheAdminAllows(string allowAttachments, bool uploaded)
        {
            var mail = SentMail(Kim);
            _addIn.WithPreferences(() =>
            {
                var data = RecordSent(mail);

                var history = Assert.Single(_addIn.HistoriesRegarding(mail.Subject));
                // Uploads are tied to the history by historyId, so only this mail's attachment is
                // counted.
                var attachments = _addIn.Stored("attachments").Where(a => (string)a["historyId"] == (string)history["id"]).ToList();
                if (!uploaded)
                {
                    Assert.Empty(attachments);
                    return;
                }
                var attachment = Assert.Single(attachments);
                // The uploaded file name is the name part of the path that MailItemData saved the
                // mail to.
                Assert.Equal(System.IO.Path.GetFileName(data.MSGFileName), (string)attachment["fileName"]);
                // The data is base64. Decoded as UTF-8, it must contain a Subject line for this
                // mail.
                Assert.Contains("Subject: " + mail.Subject, Encoding.UTF8.GetString(Convert.FromBase64String((string)attachment["data"])));
            }, ("ALLOW_EMAIL_ATTACHMENTS", allowAttachments), (AddInFixture.UserKey("HISTORYOPTION"), "EmailAsAttachment"));
        }

        /// <summary>
        /// A sent mail as ItemSend would see it, already in Sent Items. It is marked sent, since an
        /// unsent mail's PropertyAccessor is released in MailItemData and that fails on the stand-in.
        /// </summary>
        private StandInMailItem SentMail(params string[] to)
        {
            var mail = AddInFixture.Mail(AddInFixture.UserName, AddInFixture.UserEmail, "Sent " + Guid.NewGuid(), to);
            // ItemAdd is not raised, so the only recording is the one RecordSent triggers.
            _addIn.Outlook.Session.SentItems.AddItem(mail, raiseItemAdd: false);
            return mail;
        }

        /// <summary>What ItemSend does after its checks: copy the mail, then AddSentEmailToHistory.</summary>
        private OutlookApplication.MailItemData RecordSent(StandInMailItem mail)
        {
            var data = new OutlookApplication.MailItemData(mail);
            // The private wrapper that ThisAddIn holds; AddSentEmailToHistory is called on it.
            var wrapper = typeof(ThisAddIn).GetField("outlookApplicationWrapper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_addIn.AddIn);
            var record = typeof(OutlookApplication).GetMethod("AddSentEmailToHistory", BindingFlags.NonPublic | BindingFlags.Instance);
            // The task must resolve to true. Result blocks, so the history is already stored when
            // the caller looks.
            Assert.True(((Task<bool>)record.Invoke(wrapper, new object[] { data })).Result);
            return data;
        }

        #endregion

        #region Received mail

        /// <summary>NewMailEx and the Inbox's ItemAdd share one cache, whichever reports the mail first.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReceivedMailFromAContactRecordsOneHistoryWhicheverEventComesFirst(bool newMailExFirst)
        {
            var mail = AddInFixture.Mail("Kim Ames", Kim, "Received " + Guid.NewGuid(), AddInFixture.UserEmail);
            var inbox = _addIn.Outlook.Session.Inbox;
            _addIn.WithPreferences(() =>
            {
                // When NewMailEx comes first, the item is added silently here, and ItemAdd is
                // raised later by the second AddItem. Otherwise ItemAdd fires here, before
                // NewMailEx.
                inbox.AddItem(mail, raiseItemAdd: !newMailExFirst);
                _addIn.Outlook.RaiseNewMailEx(mail.EntryID);
                if (newMailExFirst)
                    inbox.AddItem(mail);

                // WaitFor returns true once any history with the subject appears.
                Assert.True(AddInFixture.WaitFor(() => _addIn.HistoriesRegarding(mail.Subject).Any()));
            }, (AddInFixture.UserKey("HISTORYRECEIVEPRIVATE"), "TRUE"));

            // Waits the given span for a second history. WaitFor must return false, meaning the
            // two events together recorded the mail only once.
            Assert.False(AddInFixture.WaitFor(() => _addIn.HistoriesRegarding(mail.Subject).Count > 1, 1500));
            var history = Assert.Single(_addIn.HistoriesRegarding(mail.Subject));
            // The received history has type 104, starts at ReceivedTime, and is private through
            // HISTORYRECEIVEPRIVATE.
            Assert.Equal(104, (int)history["historyTypeID"]);
            Assert.Equal(new DateTimeOffset(mail.ReceivedTime), DateTimeOffset.Parse((string)history["startTime"]));
            Assert.Equal(new[] { "c-kim" }, ContactIds(history));
            Assert.True((bool)history["isPrivate"]);
        }

        /// <summary>
        /// Mail sent before the setup date (2020-01-01), the option None, and mail from a user while
        /// the admin does not allow users record nothing. A later mail from a contact, recorded on
        /// the same thread pool, is waited for before looking.
        /// </summary>
        [Theory]
        [InlineData(Kim, "2019-12-31", null)]
        [InlineData(Kim, null, "None")]
        [InlineData(Ben, null, null)]
        public void ReceivedMailRecordsNothing(string from, string sentOn, string incomingOption)
        {
            var mail = AddInFixture.Mail("Sender", from, "Not recorded " + Guid.NewGuid(), AddInFixture.UserEmail);
            // Only the first row backdates the mail.
            if (sentOn != null)
                mail.SentOn = DateTime.Parse(sentOn);
            // Comes from contact c-kim, so it is recorded under the default options and shows when
            // the pool has caught up.
            var marker = AddInFixture.Mail("Kim Ames", Kim, "Marker " + Guid.NewGuid(), AddInFixture.UserEmail);
            var inbox = _addIn.Outlook.Session.Inbox;

            // Only the unrecorded mail is reported while these preferences apply. A null option
            // falls back to DateTimeSubject, which leaves the sender or the date to decide.
            _addIn.WithPreferences(() =>
            {
                inbox.AddItem(mail, raiseItemAdd: false);
                _addIn.Outlook.RaiseNewMailEx(mail.EntryID);
            }, (AddInFixture.UserKey("HISTORYINCOMINGOPTION"), incomingOption ?? "DateTimeSubject"));
            // Reported after the preferences end, so the marker is recorded under the defaults.
            inbox.AddItem(marker, raiseItemAdd: false);
            _addIn.Outlook.RaiseNewMailEx(marker.EntryID);

            // Seeing the marker is what makes the absence check below meaningful.
            Assert.True(AddInFixture.WaitFor(() => _addIn.HistoriesRegarding(marker.Subject).Any()));
            // A history with no subject (as the option None would post) still carries the received time.
            var received = new DateTimeOffset(mail.ReceivedTime);
            Assert.DoesNotContain(_addIn.Stored("histories"), h => (string)h["regarding"] == mail.Subject || DateTimeOffset.Parse((string)h["startTime"]) == received);
        }

        [Fact]
        public void AReceivedMailWhoseContactLookupFailsIsLogged()
        {
            var mail = AddInFixture.Mail("Kim Ames", Kim, "Server down " + Guid.NewGuid(), AddInFixture.UserEmail);
            _addIn.Outlook.Session.Inbox.AddItem(mail, raiseItemAdd: false);
            // With the server stopped, the contact lookup for the received mail fails.
            _addIn.Server.Stop();
            try
            {
                _addIn.Outlook.RaiseNewMailEx(mail.EntryID);

                // Contains is a plain substring match, so the asterisk is part of the expected log
                // text and not a wildcard.
                Assert.True(AddInFixture.WaitFor(() => AddInFixture.LogText().Contains("AddReceivedEmailToHistory * WebApiException: 0")));
            }
            finally
            {
                // Restarted in the finally at the fixture's URL with a trailing slash, so later
                // tests have a server again.
                _addIn.Server.Start(_addIn.Url + "/");
            }
        }

        #endregion

        /// <summary>
        /// Sorted ordinally, so the expected arrays can list ids in a fixed order however the
        /// server returns them.
        /// </summary>
        private static string[] ContactIds(JObject history) =>
            AddInFixture.ContactIds(history).OrderBy(id => id, StringComparer.Ordinal).ToArray();
    }
}
