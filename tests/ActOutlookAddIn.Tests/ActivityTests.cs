/*
 * Drives the add-in's activity and contact services, taken from ServiceContainer.Current, against
 * the fixture's server, then reads the server's store through AddInFixture.Stored to see what was
 * posted. One test adds an activity and calls the private GetActivityByExternalId by reflection,
 * to show that a later update keeps the same id. Another test puts a recording IActivityService
 * into the container's private dictionary for one calendar ItemAdd, so only the choice to create
 * an activity is seen. A finally block puts the real service back afterwards. The other tests
 * cover contact creation, a refused bearer token, email matching and manual attach history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Repository;
using ActOutlookAddIn.Services;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.StandIn;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ActOutlookAddIn.Tests
{
    /// <summary>
    /// Accepted meeting to activity, Create Contact, Create Activity and Attach to Contacts, up to
    /// where their WPF dialogs start (the service calls they end in).
    /// </summary>
    [Collection("AddIn")]
    public class ActivityTests
    {
        /// <summary>
        /// Given by xUnit to every class in the AddIn collection, so they all share one add-in,
        /// Outlook session and server.
        /// </summary>
        private readonly AddInFixture _addIn;

        public ActivityTests(AddInFixture addIn)
        {
            _addIn = addIn;
        }

        /// <summary>
        /// Cast to the concrete type because FindByExternalId reflects on ActivityService. The cast
        /// would fail while the recorder test has a different registration in place.
        /// </summary>
        private static ActivityService Activities => (ActivityService)ServiceContainer.Current.Get<IActivityService>();
        private static IContactService Contacts => ServiceContainer.Current.Get<IContactService>();

        // The lookup CreateActivity makes before it decides between add and update.
        private static ActivityOccurrence FindByExternalId(string globalId) =>
            (ActivityOccurrence)typeof(ActivityService).GetMethod("GetActivityByExternalId", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Activities, new object[] { globalId });

        [Fact]
        public void AnActivityIsStoredThenFoundByItsExternalIdAndUpdatedInPlace()
        {
            // A fresh 32-hex-digit id keeps this activity apart from anything already stored, so
            // the first lookup must come back null.
            string globalId = Guid.NewGuid().ToString("N");
            Assert.Null(FindByExternalId(globalId));

            // The asserts below compare plain DateTime values, so the server round trip must give
            // back the same ticks for start and end.
            var start = new DateTime(2030, 5, 6, 9, 30, 0);
            // Result blocks until the post completes. The task resolves to the new id, which the
            // stored record must carry.
            var id = Activities.AddActivityOccurrence(new ActivityOccurrence
            {
                ActivityTypeId = "at-meeting",
                ActivityTypeName = "Meeting",
                ActivityPriorityName = "Medium",
                Subject = "Plan " + globalId,
                StartTime = start,
                EndTime = start.AddHours(1),
                Contacts = new List<EmbeddedActivityContact> { new EmbeddedActivityContact { Id = "c-jo", DisplayName = "Jo Park" }, new EmbeddedActivityContact { Id = "c-kim", DisplayName = "Kim Ames" } },
                ExternalId = globalId,
            }).Result;

            Assert.NotNull(id);
            // Single also proves that exactly one stored record has this external id.
            var stored = _addIn.Stored("activities").Single(a => (string)a["externalId"] == globalId);
            Assert.Equal(id, (string)stored["id"]);
            Assert.Equal("at-meeting", (string)stored["activityTypeId"]);
            // The order matters here: the stored contacts must keep the order of the Contacts
            // list.
            Assert.Equal(new[] { "c-jo", "c-kim" }, AddInFixture.ContactIds(stored));

            // The appointment seen again: the lookup finds that activity, and the update keeps it one.
            var found = FindByExternalId(globalId);
            Assert.Equal(id, found.Id);
            Assert.Equal(start, found.StartTime);
            Assert.Equal(start.AddHours(1), found.EndTime);
            // An unknown external id gives null, which is the case where CreateActivity adds
            // rather than updates.
            Assert.Null(FindByExternalId(Guid.NewGuid().ToString("N")));
            found.Subject = "Moved " + globalId;
            found.StartTime = start.AddDays(1);
            // The update resolves to the existing id, not to a new one.
            Assert.Equal(id, Activities.UpdateActivityOccurrence(found).Result);

            // There is still one record for the external id, so the update replaced the activity
            // instead of adding a second one.
            stored = _addIn.Stored("activities").Single(a => (string)a["externalId"] == globalId);
            Assert.Equal(id, (string)stored["id"]);
            Assert.Equal("Moved " + globalId, (string)stored["subject"]);
            // Reading again through the lookup shows that the start moved by one day made it to
            // the server and back.
            Assert.Equal(start.AddDays(1), FindByExternalId(globalId).StartTime);
        }

        /// <summary>
        /// ActivityService.CreateActivity names the WPF Create Activity dialog, so under Mono it
        /// fails as a whole before its first line; this stand-in records the appointments handed
        /// to it and forwards everything else to the add-in's own service.
        /// </summary>
        private class RecordingActivityService : IActivityService
        {
            private readonly IActivityService _service;
            /// <summary>
            /// Every item handed to CreateActivity, in call order. The theory compares this list to
            /// either the meeting or nothing.
            /// </summary>
            public readonly List<object> Created = new List<object>();

            public RecordingActivityService(IActivityService service) { _service = service; }

            public Dictionary<string, HistoryType2> HistoryType2s => _service.HistoryType2s;
            public List<ActivityType> ActivityTypes => _service.ActivityTypes;
            public Task<string> AddContactHistory(IEnumerable<EmbeddedContact> contacts, OutlookApplication.MailItemData mailItemData, HistoryRecordingOptions.HistoryEmailRecordingOption option, bool isPrivate) => _service.AddContactHistory(contacts, mailItemData, option, isPrivate);
            public Task<string> AddHistory(IEnumerable<Contact> contacts, OutlookApplication.MailItemData mailItemData, HistoryRecordingOptions.HistoryEmailRecordingOption option, bool isPrivate) => _service.AddHistory(contacts, mailItemData, option, isPrivate);
            public Task<string> AddActivityOccurrence(ActivityOccurrence activityOccurrence) => _service.AddActivityOccurrence(activityOccurrence);
            public Task<bool> LoadHistoryType2s() => _service.LoadHistoryType2s();
            public Task<bool> LoadActivityTypes() => _service.LoadActivityTypes();
            /// <summary>
            /// Records the item and reports success, and never reaches the dialog.
            /// </summary>
            public bool CreateActivity(object outlookItem) { Created.Add(outlookItem); return true; }
        }

        /// <summary>
        /// Only the first row expects an activity: someone else organised it, a response was asked
        /// for, and it was accepted. Each of the other rows changes exactly one of these three
        /// conditions.
        /// </summary>
        [Theory]
        [InlineData("jo.park@harbor.example.com", true, OlResponseStatus.olResponseAccepted, true)]
        [InlineData(AddInFixture.UserEmail, true, OlResponseStatus.olResponseAccepted, false)]
        [InlineData("jo.park@harbor.example.com", true, OlResponseStatus.olResponseTentative, false)]
        [InlineData("jo.park@harbor.example.com", false, OlResponseStatus.olResponseAccepted, false)]
        public void OnlyAnAcceptedMeetingThatAskedForAResponseAndThatAnotherOrganisedGoesOnToAnActivity(string organiser, bool responseRequested, OlResponseStatus status, bool goesOn)
        {
            // Reads the container's private _service dictionary so the IActivityService
            // registration can be replaced in place. Get alone gives no way to do that.
            var services = (Dictionary<Type, object>)typeof(ServiceContainer).GetField("_service", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ServiceContainer.Current);
            // Kept so the finally can restore this exact instance.
            var service = (IActivityService)services[typeof(IActivityService)];
            var recorder = new RecordingActivityService(service);
            var meeting = new StandInAppointmentItem
            {
                Subject = "Review " + Guid.NewGuid(),
                Organizer = StandInAddressEntry.Smtp("Organiser", organiser),
                ResponseRequested = responseRequested,
                ResponseStatus = status,
                Start = DateTime.Now.AddDays(1),
                End = DateTime.Now.AddDays(1).AddHours(1),
            };
            // A To recipient besides the organiser, as a real invitation would have.
            meeting.Recipients.Add(StandInAddressEntry.Smtp("Kim Ames", "kim.ames@harbor.example.com"), OlMailRecipientType.olTo);
            try
            {
                // The assert after the finally relies on the add-in calling CreateActivity during
                // AddItem, while the recorder is still registered.
                services[typeof(IActivityService)] = recorder;
                _addIn.Outlook.Session.Calendar.AddItem(meeting);
            }
            finally
            {
                // Runs even if AddItem throws, so the later tests in the collection get the real
                // service back.
                services[typeof(IActivityService)] = service;
            }

            // The recorder must hold that same meeting object exactly once, or nothing at all.
            Assert.Equal(goesOn ? new object[] { meeting } : new object[0], recorder.Created);
        }

        [Fact]
        public void AddContactCreatesTheContactAndReturnsItsId()
        {
            // A unique address lets the stored contact be found by email and kept apart from the
            // fixture's contacts.
            string address = $"new.{Guid.NewGuid():N}@example.net";
            var id = Contacts.AddContact(new Contact { FullName = "Nia Quinn", EmailAddress = address }).Result;

            var stored = _addIn.Stored("contacts").Single(c => (string)c["emailAddress"] == address);
            Assert.Equal(id, (string)stored["id"]);
            Assert.Equal("Nia Quinn", (string)stored["fullName"]);
            // Removes the new contact under the store's lock, the same lock other tests take. This
            // way the later email-matching tests see an unchanged contact list.
            lock (_addIn.Server.Store)
                _addIn.Server.Store["contacts"].RemoveAll(c => (string)c["id"] == id);
        }

        [Fact]
        public void ARefusedPostGivesNoIdAndStoresNothing()
        {
            // The original token is saved so the finally can restore it for every test that runs
            // after this one.
            var configuration = ServiceContainer.Current.Get<IApiClient>().Configuration;
            string token = configuration.BearerToken;
            string address = $"refused.{Guid.NewGuid():N}@example.net";
            try
            {
                // With this token the server refuses both posts. Each call must then resolve to
                // null rather than throw.
                configuration.BearerToken = "expired";
                Assert.Null(Contacts.AddContact(new Contact { FullName = "Refused", EmailAddress = address }).Result);
                Assert.Null(Activities.AddActivityOccurrence(new ActivityOccurrence { Subject = address, ExternalId = address }).Result);
            }
            finally
            {
                configuration.BearerToken = token;
            }
            // Checked after the token is restored: neither refused post left a record behind.
            Assert.DoesNotContain(_addIn.Stored("contacts"), c => (string)c["emailAddress"] == address);
            Assert.DoesNotContain(_addIn.Stored("activities"), a => (string)a["externalId"] == address);
        }

        [Fact]
        public void ContactsAreMatchedOnEveryEmailFieldIgnoringCaseAndQuotes()
        {
            // Create Activity offers the sender (or the recipients) and the user.
            var addresses = new List<string> { "JO@Home.Example.org", "lou.o'neil@maple.example.com", "ned@mail.example.org", "nobody@example.net", AddInFixture.UserEmail };
            // EmailFields resolves to the fields that are searched. Each address is matched
            // against every one of them.
            var matches = Contacts.GetContactsFromEmail(addresses, Contacts.EmailFields().Result).Result;
            // Five addresses give four matches, in address order. The mixed-case address still
            // finds c-jo, the one with an apostrophe finds c-lou, the unknown one drops out, and
            // the user's own address finds c-ann.
            Assert.Equal(new[] { "c-jo", "c-lou", "c-ned", "c-ann" }, matches.Select(c => c.Id));
        }

        [Theory]
        [InlineData("Inbox")]
        [InlineData("Sent Items")]
        public void AManualAttachRecordsTheAttachTypeOnEachChosenContact(string folderName)
        {
            var session = _addIn.Outlook.Session;
            var folder = folderName == "Inbox" ? session.Inbox : session.SentItems;
            string subject = "Attach " + Guid.NewGuid();
            var mail = AddInFixture.Mail("Jo Park", "jo.park@harbor.example.com", subject, AddInFixture.UserEmail);
            // Added without ItemAdd, so the add-in's own handling posts nothing. The Single below
            // depends on this being the only history.
            folder.AddItem(mail, raiseItemAdd: false);
            var chosen = new[] { new EmbeddedContact { Id = "c-kim", DisplayName = "Kim Ames" }, new EmbeddedContact { Id = "c-max", DisplayName = "Max Reyes" } };

            // The manual attach path: the flag is set on the copied data before the post.
            var data = new OutlookApplication.MailItemData(mail) { manualAttach = true };
            var id = Activities.AddContactHistory(chosen, data, HistoryRecordingOptions.HistoryEmailRecordingOption.DateTimeSubject, false).Result;

            var history = _addIn.HistoriesRegarding(subject).Single();
            Assert.Equal(id, (string)history["id"]);
            // The key is read ignoring case, so both historyTypeId and historyTypeID match. The
            // type must be 102 whether the mail is in the Inbox or in Sent Items.
            Assert.Equal(102, (int)history.GetValue("historyTypeId", StringComparison.OrdinalIgnoreCase));
            Assert.Equal(new[] { "c-kim", "c-max" }, AddInFixture.ContactIds(history));
        }
    }
}
