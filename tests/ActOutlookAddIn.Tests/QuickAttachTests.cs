/*
 * Drives Quick Attach to Contacts from the ribbon over selected mails, then checks which histories
 * the server store holds and what the toast summary says. QuickAttach maps option pairs to user
 * keys and, inside WithPreferences, files the mails, selects them in the explorer and clicks the
 * button. It then takes the toasts opened during the click by comparing open forms before and
 * after, reads their title and message labels, and closes them. Subjects carry a random suffix
 * from Unique, so HistoriesRegarding finds only the histories made by the current test in the
 * shared store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ActOutlookAddIn.Dialogs;
using Microsoft.Office.Interop.Outlook.StandIn;
using Microsoft.Office.Tools.Ribbon.StandIn;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ActOutlookAddIn.Tests
{
    /// <summary>Quick Attach to Contacts, clicked on the ribbon with mails selected.</summary>
    [Collection("AddIn")]
    public class QuickAttachTests
    {
        /// <summary>
        /// The expected summaries are built with the platform newline, matching the toast text line
        /// for line.
        /// </summary>
        private static readonly string NL = Environment.NewLine;
        private readonly AddInFixture _addIn;

        public QuickAttachTests(AddInFixture addIn)
        {
            _addIn = addIn;
        }

        /// <summary>
        /// Stores the options (pairs of option and value) for the test's span, selects the mails
        /// (filed in a folder without ItemAdd) and clicks Quick Attach; returns the toasts it
        /// opened, as title and message, after closing them.
        /// </summary>
        private List<(string Title, string Message)> QuickAttach(StandInFolder folder, StandInMailItem[] mails, params string[] options)
        {
            // Length / 2 drops a trailing unpaired option; for example
            // ("HISTORYATTACHCONTACTTYPE", "From") becomes one pair of
            // UserKey("HISTORYATTACHCONTACTTYPE") and "From".
            var preferences = Enumerable.Range(0, options.Length / 2).Select(i => (AddInFixture.UserKey(options[2 * i]), options[2 * i + 1])).ToArray();
            // Snapshot of toasts already open, so toasts left by earlier tests are not returned.
            var open = Application.OpenForms.OfType<ToastForm>().ToList();
            _addIn.WithPreferences(() =>
            {
                foreach (var mail in mails)
                    folder.AddItem(mail, raiseItemAdd: false);
                _addIn.Explorer.Select(mails);
                RibbonStandIn.FindButton(_addIn.Ribbon, "QuickAttachToContacts").PerformClick();
            }, preferences);
            // Except keeps only the toasts opened during the click.
            var toasts = Application.OpenForms.OfType<ToastForm>().Except(open).ToList();
            // Controls are looked up by name; a toast without either label would give null here
            // and throw.
            var texts = toasts.Select(t => (t.Controls["lblTitle"].Text, t.Controls["lblMessage"].Text)).ToList();
            // Closing them keeps them out of the next test's snapshot.
            toasts.ForEach(t => t.Close());
            return texts;
        }

        /// <summary>
        /// Appends the first 8 of the 32 hex digits of a new Guid, for example "Contact type
        /// 1a2b3c4d".
        /// </summary>
        private static string Unique(string prefix) => prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The contact type picks who gets the history: the sender, the To address, the CC address,
        /// or all three in To, CC, From order.
        /// </summary>
        [Theory]
        [InlineData("From", "c-jo")]
        [InlineData("To", "c-kim")]
        [InlineData("CC", "c-max")]
        [InlineData("All", "c-kim c-max c-jo")]
        public void OneHistoryGoesToThePeopleTheContactTypeNames(string contactType, string expected)
        {
            string subject = Unique("Contact type");
            var mail = AddInFixture.Mail("Jo Park", "jo.park@harbor.example.com", subject, "kim.ames@harbor.example.com");
            mail.CC = "max.reyes@maple.example.com";

            QuickAttach(_addIn.Outlook.Session.Inbox, new[] { mail }, "HISTORYATTACHCONTACTTYPE", contactType);

            // Single asserts that the click made exactly one history for the mail.
            Assert.Equal(expected.Split(' '), AddInFixture.ContactIds(_addIn.HistoriesRegarding(subject).Single()));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AMissingContactIsCreatedOnlyWhereTheOptionSaysSoAndTheSummarySaysWhatWasDone(bool create)
        {
            string known = Unique("Known"), unknown = Unique("Unknown");
            // A fresh address, so no existing contact can match the second mail's sender.
            string address = $"nia.{Guid.NewGuid():N}@example.net";
            var mails = new[]
            {
                AddInFixture.Mail("Jo Park", "jo.park@harbor.example.com", known, AddInFixture.UserEmail),
                AddInFixture.Mail("Nia Quinn", address, unknown, AddInFixture.UserEmail),
            };

            var toasts = QuickAttach(_addIn.Outlook.Session.Inbox, mails, "HISTORYATTACHCONTACTTYPE", "From", "HISTORYATTACHCREATECONTACTS", create ? "TRUE" : "FALSE");

            // The created contact is read before it is removed from the shared store, so later
            // tests never see it.
            var created = _addIn.Stored("contacts").Where(c => (string)c["emailAddress"] == address).ToList();
            lock (_addIn.Server.Store)
                _addIn.Server.Store["contacts"].RemoveAll(c => (string)c["emailAddress"] == address);
            Assert.Equal(new[] { "c-jo" }, AddInFixture.ContactIds(_addIn.HistoriesRegarding(known).Single()));
            string summary = $"Histories created:{NL}{NL}\tJo Park ({known}){NL}";
            if (create)
            {
                Assert.Equal("Nia Quinn", (string)created.Single()["fullName"]);
                Assert.Equal(new[] { (string)created[0]["id"] }, AddInFixture.ContactIds(_addIn.HistoriesRegarding(unknown).Single()));
                // "Known" plus a space and 8 characters is 14 characters and is shown whole;
                // "Unknown" plus a space and 8 characters is 16, so only the first 15 are shown,
                // followed by "...".
                summary += $"\tNia Quinn ({unknown.Substring(0, 15)}...){NL}";
            }
            else
            {
                Assert.Empty(created);
                Assert.Empty(_addIn.HistoriesRegarding(unknown));
                // Without creation, the unmatched sender is listed in its own section after the
                // created histories.
                summary += $"No matching contacts:{NL}{NL}\tNia Quinn ({unknown.Substring(0, 15)}...){NL}";
            }
            // Subjects over 15 characters are cut in the summary.
            Assert.Equal(("Attach to Contacts", summary), toasts.Single());
        }

        /// <summary>
        /// With contact type CC, the first mail has no CC and is skipped; the loop still goes on to
        /// the second.
        /// </summary>
        [Fact]
        public void AMailWithNobodyToAttachToIsSkippedAndTheNextOneStillGetsItsHistory()
        {
            string nobody = Unique("No CC"), next = Unique("CC Max");
            var mails = new[]
            {
                AddInFixture.Mail("Jo Park", "jo.park@harbor.example.com", nobody, AddInFixture.UserEmail),
                AddInFixture.Mail("Jo Park", "jo.park@harbor.example.com", next, AddInFixture.UserEmail),
            };
            mails[1].CC = "max.reyes@maple.example.com";

            var toasts = QuickAttach(_addIn.Outlook.Session.Inbox, mails, "HISTORYATTACHCONTACTTYPE", "CC");

            Assert.Empty(_addIn.HistoriesRegarding(nobody));
            Assert.Equal(new[] { "c-max" }, AddInFixture.ContactIds(_addIn.HistoriesRegarding(next).Single()));
            // The skipped mail gets no line at all, not even under "No matching contacts".
            Assert.Equal(("Attach to Contacts", $"Histories created:{NL}{NL}\tJo Park ({next}){NL}"), toasts.Single());
        }

        /// <summary>
        /// With HISTORYATTACHADDMYRECORD set to TRUE, the user's own address among the recipients
        /// is left out, so only the To and From contacts remain.
        /// </summary>
        [Fact]
        public void MyOwnRecordIsLeftOutWhereTheOptionSaysSo()
        {
            string subject = Unique("Exclude me");
            var mail = AddInFixture.Mail("Jo Park", "jo.park@harbor.example.com", subject, AddInFixture.UserEmail, "kim.ames@harbor.example.com");

            QuickAttach(_addIn.Outlook.Session.Inbox, new[] { mail }, "HISTORYATTACHCONTACTTYPE", "All", "HISTORYATTACHADDMYRECORD", "TRUE");

            Assert.Equal(new[] { "c-kim", "c-jo" }, AddInFixture.ContactIds(_addIn.HistoriesRegarding(subject).Single()));
        }

        /// <summary>
        /// The user sent the mail and only From counts, so once the user's own record is left out
        /// nobody is left; the toast title here is the singular "Attach to Contact".
        /// </summary>
        [Fact]
        public void FromOnMailISentWithMyRecordLeftOutRecordsNothingAndSaysWhy()
        {
            string subject = Unique("Sent by me");
            var mail = AddInFixture.Mail(AddInFixture.UserName, AddInFixture.UserEmail, subject, "kim.ames@harbor.example.com");

            var toasts = QuickAttach(_addIn.Outlook.Session.SentItems, new[] { mail }, "HISTORYATTACHCONTACTTYPE", "From", "HISTORYATTACHADDMYRECORD", "TRUE");

            Assert.Empty(_addIn.HistoriesRegarding(subject));
            Assert.Equal(new[] { ("Attach to Contact", "No history was created: you sent this email, and your preferences exclude your own record.") }, toasts);
        }

        /// <summary>
        /// HISTORYATTACHOPTION set to None stops the history before any contact is matched, with
        /// its own toast title.
        /// </summary>
        [Fact]
        public void TheHistoryOptionNoneRecordsNothingAndSaysSo()
        {
            string subject = Unique("None");
            var mail = AddInFixture.Mail("Jo Park", "jo.park@harbor.example.com", subject, AddInFixture.UserEmail);

            var toasts = QuickAttach(_addIn.Outlook.Session.Inbox, new[] { mail }, "HISTORYATTACHCONTACTTYPE", "From", "HISTORYATTACHOPTION", "None");

            Assert.Empty(_addIn.HistoriesRegarding(subject));
            Assert.Equal(new[] { ("Create History", "No history was created: the history type is set to None in your preferences.") }, toasts);
        }
    }
}
