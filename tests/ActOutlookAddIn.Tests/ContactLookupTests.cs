using System.Collections.Generic;
using System.Linq;
using ActOutlookAddIn.Services;
using Xunit;

namespace ActOutlookAddIn.Tests
{
    /// <summary>Matching mail addresses to contacts, which mail history, meetings, Create Activity and Quick Attach rest on.</summary>
    [Collection("AddIn")]
    public class ContactLookupTests
    {
        private readonly IContactService _contacts = ServiceContainer.Current.Get<IContactService>();

        public ContactLookupTests(AddInFixture addIn)
        {
        }

        /// <summary>
        /// With the database's email fields every field is searched; without them only emailAddress;
        /// a quote in the address is doubled in the filter.
        /// </summary>
        [Theory]
        [InlineData("ned@mail.example.org", true, "c-ned")]
        [InlineData("lou.o'neil@maple.example.com", true, "c-lou")]
        [InlineData("jo.park@harbor.example.com", false, "c-jo")]
        public void AnAddressIsMatchedOnTheEmailFieldsSearched(string address, bool withFields, string expected)
        {
            var fields = withFields ? _contacts.EmailFields().Result : null;
            if (withFields)
                Assert.Equal(new[] { "emailAddress", "personalEmail" }, fields);

            var found = _contacts.GetContactFromEmail(address, fields).Result;

            Assert.Equal(expected, found == null ? null : Assert.Single(found).Id);
        }

        [Fact]
        public void NoMatchGivesNullForOneAddressAndAnEmptyListForSeveral()
        {
            var fields = _contacts.EmailFields().Result;

            Assert.Null(_contacts.GetContactFromEmail("nobody@nowhere.example.net", fields).Result);
            Assert.Empty(_contacts.GetContactsFromEmail(new List<string> { "nobody@nowhere.example.net", "no.one@nowhere.example.net" }, fields).Result);
        }
    }
}
