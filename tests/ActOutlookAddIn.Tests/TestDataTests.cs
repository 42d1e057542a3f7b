/*
 * Checks ContactTesting.RunMethods end to end. It writes four CSV files into the parent of the
 * working directory, runs the method with the shared API client and then inspects the server
 * store. Two seeded contacts give the delete and edit rows something to act on. Every id, address
 * and preference name carries a random tag, so the assertions and the cleanup touch only this
 * test's records. The finally block deletes the files and removes the tagged records even when an
 * assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Repository;
using ActOutlookAddIn.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ActOutlookAddIn.Tests
{
    /// <summary>The CSV test data one folder above the working folder.</summary>
    [Collection("AddIn")]
    public class TestDataTests
    {
        private readonly AddInFixture _addIn;

        public TestDataTests(AddInFixture addIn)
        {
            _addIn = addIn;
        }

        [Fact]
        public void RunMethodsAddsDeletesAndEditsContactsAndAddsPreferences()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string deleted = "td-del-" + tag, edited = "td-edit-" + tag, preference = "TESTDATA_" + tag;
            // The server store is shared with the request handling, so it is changed only under
            // its lock.
            lock (_addIn.Server.Store)
            {
                _addIn.Server.Store["contacts"].Add(new JObject { ["id"] = deleted, ["firstName"] = "Del", ["lastName"] = tag });
                _addIn.Server.Store["contacts"].Add(new JObject { ["id"] = edited, ["firstName"] = "Ed", ["lastName"] = tag, ["company"] = "Old Co" });
            }
            // The parent of the working directory is where RunMethods looks for its files.
            string parent = Directory.GetParent(Directory.GetCurrentDirectory()).FullName;
            var files = new[]
            {
                ("FakeNames.csv", $"Tess,Load,tess.{tag}@data.example.com\nTim,Load,tim.{tag}@data.example.com"),
                ("DeleteTestContacts.csv", $"{deleted},Del,{tag}"),
                ("EditTestContacts.csv", $"{edited},Eddie,Edited,New Co,eddie.{tag}@data.example.com"),
                ("Preferences.csv", $"{preference},VALUE-{tag}"),
            };
            try
            {
                foreach (var (name, text) in files)
                    File.WriteAllText(Path.Combine(parent, name), text);

                new ContactTesting(ServiceContainer.Current.Get<ILogSupport>()).RunMethods(ServiceContainer.Current.Get<IApiClient>());

                var contacts = _addIn.Stored("contacts");
                // The tag filter leaves only this run's loaded contacts, in the file's row order.
                Assert.Equal(new[] { "Tess Load", "Tim Load" }, contacts.Where(c => ((string)c["emailAddress"])?.EndsWith($".{tag}@data.example.com") == true && (string)c["lastName"] == "Load")
                    .Select(c => c["firstName"] + " " + c["lastName"]));
                Assert.DoesNotContain(contacts, c => (string)c["id"] == deleted);
                var edit = contacts.Single(c => (string)c["id"] == edited);
                Assert.Equal(new[] { "Eddie", "Edited", "New Co", $"eddie.{tag}@data.example.com" },
                    new[] { "firstName", "lastName", "company", "emailAddress" }.Select(f => (string)edit[f]));
                Assert.Equal($"VALUE-{tag}", (string)_addIn.Stored("preferences").Single(p => (string)p["name"] == preference)["value"]);
            }
            finally
            {
                foreach (var (name, _) in files)
                    File.Delete(Path.Combine(parent, name));
                lock (_addIn.Server.Store)
                {
                    // Contacts loaded from FakeNames.csv are found by their tagged address suffix,
                    // since their ids are not known here.
                    _addIn.Server.Store["contacts"].RemoveAll(c => (string)c["id"] == deleted || (string)c["id"] == edited
                        || ((string)c["emailAddress"])?.EndsWith($".{tag}@data.example.com") == true);
                    _addIn.Server.Store["preferences"].RemoveAll(p => (string)p["name"] == preference);
                }
            }
        }
    }
}
