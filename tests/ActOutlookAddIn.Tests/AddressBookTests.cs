/*
 * Runs the address book view model, built the way the ribbon builds it, against the fixture's
 * server. Each test puts its own contacts straight into the server store under the store's lock,
 * searches through ExecuteSearch or ExecuteSearchInternal, and reads Contacts, PageCount and
 * CurrentPage. The contacts are removed again in a finally. The last test gives the model a reply
 * mail as its inline response and checks that chosen contacts join the To and Bcc strings without
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Repository;
using ActOutlookAddIn.Dialogs;
using ActOutlookAddIn.Services;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.StandIn;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ActOutlookAddIn.Tests
{
    /// <summary>
    /// The address book's view model against the server. Under Mono only a search by name
    /// that finds contacts runs: FieldSearchBy's setter, MovePrevious and MoveNext (and so a search
    /// that finds nothing) name WPF's CommandManager.
    /// </summary>
    [Collection("AddIn")]
    public class AddressBookTests
    {
        private readonly AddInFixture _addIn;

        public AddressBookTests(AddInFixture addIn)
        {
            _addIn = addIn;
        }

        /// <summary>As ActRibbon builds it.</summary>
        private static ActAddressBookViewModel ViewModel(object inlineResponse = null) =>
            new ActAddressBookViewModel(ServiceContainer.Current.Get<IApiClient>(), ServiceContainer.Current.Get<ILogSupport>(), inlineResponse);

        /// <summary>Stores contacts named "{first} {last}" on the server for the test, and removes them after it.</summary>
        private void WithContacts(IEnumerable<JObject> contacts, Action test)
        {
            // Collects the ids given to this call's contacts, so that cleanup removes only those.
            var ids = new List<string>();
            // The same lock the other tests take, so the contact list never changes while another
            // reader is walking it.
            lock (_addIn.Server.Store)
                foreach (var contact in contacts)
                {
                    // Each contact gets a new GUID-based id.
                    contact["id"] = "ab-" + Guid.NewGuid();
                    // The results are compared by FullName, so it is built here from the two name
                    // parts with a space between them.
                    contact["fullName"] = contact["firstName"] + " " + contact["lastName"];
                    _addIn.Server.Store["contacts"].Add(contact);
                    ids.Add((string)contact["id"]);
                }
            // Cleanup runs even when an assertion inside the test throws.
            try
            {
                test();
            }
            finally
            {
                lock (_addIn.Server.Store)
                    _addIn.Server.Store["contacts"].RemoveAll(c => ids.Contains((string)c["id"]));
            }
        }

        /// <summary>
        /// The email may be null, which makes a contact that a search leaves out.
        /// </summary>
        private static JObject Contact(string first, string last, string email) =>
            new JObject { ["firstName"] = first, ["lastName"] = last, ["emailAddress"] = email };

        [Fact]
        public void SearchByNameFindsTheContactsWithAnEmailAddressInNameOrder()
        {
            // A six-hex-digit suffix makes the last name unique to this test, so only its own
            // contacts can match.
            string last = "Quarrel" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Of the four contacts, Tom is left out for having no email. Ada still matches with an
            // upper-case last name. Eve matches only by email, not by name, so she is left out as
            // well.
            WithContacts(new[]
            {
                Contact("Pim", last, "pim@quarrel.example.com"),
                Contact("Tom", last, null),
                Contact("Ada", last.ToUpper(), "ada@quarrel.example.com"),
                Contact("Eve", "Other", "eve." + last + "@quarrel.example.com"),
            }, () =>
            {
                var model = ViewModel();
                model.HideSelectors();
                // With no pages yet, a page asked for is still page 1.
                model.CurrentPage = 2;
                // The setter clamps the value instead of throwing.
                Assert.Equal(1, model.CurrentPage);
                model.SearchValue = last;

                // Waited on so that Contacts and PageCount are filled before the asserts run.
                model.ExecuteSearch(null).Wait();

                // Ada comes before Pim, and the upper-case last name is kept as it was stored.
                Assert.Equal(new[] { "Ada " + last.ToUpper(), "Pim " + last }, model.Contacts.Select(c => c.FullName));
                Assert.Equal(1, model.PageCount);
                Assert.Equal(1, model.CurrentPage);
            });
        }

        [Fact]
        public void SearchPagesByHundredsAndTheCurrentPageStaysWithinThePageCount()
        {
            string last = "Pager" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The names are padded to three digits (P001 to P105), so text order matches number
            // order across the page break.
            WithContacts(Enumerable.Range(1, 105).Select(n => Contact($"P{n:000}", last, $"p{n}@pager.example.com")), () =>
            {
                var model = ViewModel();
                model.SearchValue = last;
                model.ExecuteSearch(null).Wait();
                // 105 matches at 100 per page give two pages, and the first page is full.
                Assert.Equal(2, model.PageCount);
                Assert.Equal(100, model.Contacts.Count);
                Assert.Equal($"P001 {last}", model.Contacts[0].FullName);

                model.CurrentPage = 7;
                // A page past the end is clamped to the last page, which is 2.
                Assert.Equal(2, model.CurrentPage);
                // Fetches the current page, 2, without resetting it. That page holds the last five
                // contacts, P101 to P105, which need no padding.
                model.ExecuteSearchInternal().Wait();
                Assert.Equal(Enumerable.Range(101, 5).Select(n => $"P{n} {last}"), model.Contacts.Select(c => c.FullName));

                // A new search starts again at page 1.
                model.ExecuteSearch(null).Wait();
                Assert.Equal(1, model.CurrentPage);
                Assert.Equal($"P001 {last}", model.Contacts[0].FullName);
            });
        }

        [Fact]
        public void ChosenContactsAreAddedToTheInlineResponsesRecipientsOnce()
        {
            var reply = new StandInMailItem { To = "jo.park@harbor.example.com", CC = "a@x.example.com;b@x.example.com" };
            reply.Recipients.Add(StandInAddressEntry.Smtp("Kim", "kim.ames@harbor.example.com"), OlMailRecipientType.olBCC);
            var model = ViewModel(reply);
            // An inline response puts the model in compose mode, and its CC string is copied
            // unchanged.
            Assert.True(model.IsEmailCompose);
            Assert.Equal("a@x.example.com;b@x.example.com", model.CcAddresses);

            var chosen = new List<Contact>();
            // The model asks this callback for the selection, so the test controls the selection
            // through the chosen list.
            model.GetSelectedItemsCallback = () => chosen;
            model.SearchValue = "Park";
            model.ExecuteSearch(null).Wait();
            chosen.Add(model.Contacts.Single(c => c.Id == "c-jo"));
            // A contact that did not come from the search, with only an id and an email, is still
            // added.
            chosen.Add(new Contact { Id = "c-max", EmailAddress = "max.reyes@maple.example.com" });

            model.AddSelectedToItems.Execute(null);
            model.AddSelectedBccItems.Execute(null);

            // To already held c-jo's address, so that address appears once and only c-max's
            // address is appended, joined with a semicolon.
            Assert.Equal("jo.park@harbor.example.com;max.reyes@maple.example.com", model.ToAddresses);
            // Bcc keeps its existing recipient first and then adds both chosen addresses. CC is
            // left as it was.
            Assert.Equal("kim.ames@harbor.example.com;jo.park@harbor.example.com;max.reyes@maple.example.com", model.BccAddresses);
            Assert.Equal("a@x.example.com;b@x.example.com", model.CcAddresses);
        }
    }
}
