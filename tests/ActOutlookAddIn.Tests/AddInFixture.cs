using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Repository;
using ActOutlookAddIn.Services;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.StandIn;
using Microsoft.Office.Tools.Outlook.StandIn;
using Microsoft.Office.Tools.Ribbon.StandIn;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using WebApiServer;
using Xunit;

namespace ActOutlookAddIn.Tests
{
    /// <summary>
    /// Test classes marked with the collection name "AddIn" share one AddInFixture instance.
    /// </summary>
    [CollectionDefinition("AddIn")]
    public class AddInCollection : ICollectionFixture<AddInFixture>
    {
    }

    /// <summary>
    /// One add-in per process (ServiceContainer is a singleton): the stand-in server with the
    /// test database, the saved settings, the stand-in Outlook with one explorer, and ThisAddIn
    /// started by the stand-in VSTO runtime.
    /// </summary>
    public class AddInFixture : IDisposable
    {
        public const string UserName = "Ann Lee";
        public const string Password = "s3cret";
        public const string Database = "TestDB";
        public const string UserEmail = "ann.lee@example.com";
        public const string SettingsKey = @"Software\ACT\APFWOutlookAddressBooks\1";

        public StandInServer Server { get; }
        public string Url { get; }
        public StandInApplication Outlook { get; }
        public StandInExplorer Explorer { get; }
        public VstoRuntime Runtime { get; }
        public ActRibbon Ribbon { get; }
        public ThisAddIn AddIn { get; }

        public AddInFixture()
        {
            var dir = Path.GetDirectoryName(typeof(AddInFixture).Assembly.Location);
            Server = new StandInServer(Path.Combine(dir, "TestDatabase.json"));
            // Url has no trailing slash, and that is the form saved as WebAPIURL; only the listen
            // call gets "/" appended.
            Url = $"http://127.0.0.1:{StandInServer.FreePort()}";
            Server.Start(Url + "/");

            // This must follow the Url assignment, because SaveSettings writes Url into the
            // settings.
            SaveSettings(UserName, Password);
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Act\Install"))
                key.SetValue("InstallPath", dir);

            Outlook = new StandInApplication(UserName, UserEmail);
            // The window is opened without NewExplorer, like one Outlook shows at startup, and
            // ActiveExplorer returns it.
            Explorer = Outlook.Explorers.Open(Outlook.Session.Inbox, raiseNewExplorer: false);
            // Sub-folders take the parent's item type, so both hold contact items.
            Outlook.Session.Contacts.Folders.Add("Act! Address Book");
            Outlook.Session.Contacts.Folders.Add("Suppliers");

            // Office starts its add-ins, and calls their events and buttons, with no context current.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Runtime = new VstoRuntime(Outlook);
            AddIn = Runtime.Start((factory, services) => new ThisAddIn(factory, services));
            // The test thread's own context is put back once the add-in has started.
            SynchronizationContext.SetSynchronizationContext(context);
            // The cast throws if the first ribbon the runtime loaded is not an ActRibbon.
            Ribbon = (ActRibbon)Runtime.Ribbons[0];
            Outlook.RaiseMAPILogonComplete();

            // PrepareApi cannot run under Mono (its Dispatcher.Invoke(Action) is missing there), so
            // the sign-in is done as its OK path does it: token, Connected, then RefreshCaches.
            var client = ServiceContainer.Current.Get<IApiClient>();
            var token = client.RefreshAuthenticationTokenAsync().Result;
            Assert.Equal(HttpStatusCode.OK, token.StatusCode);
            client.Connected = true;
            client.Configuration.BearerToken = token.Result;
            // Both the field and the method are private and reached by name, so renaming either
            // breaks the fixture at this point.
            var helper = typeof(ThisAddIn).GetField("_addinApiHelper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AddIn);
            ((Task)typeof(AddinAPIHelper).GetMethod("RefreshCaches", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(helper, null)).Wait();
            // The ribbon is enabled only after the token is set and the caches have loaded.
            Ribbon.Enabled = true;
        }

        public void SaveSettings(string user, string password)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue("user", user);
                key.SetValue("password", Convert.ToBase64String(Encoding.UTF8.GetBytes(password)));
                key.SetValue("host", "localhost");
                key.SetValue("database", Database);
                key.SetValue("WebAPIURL", Url);
            }
        }

        /// <summary>A copy of what the server holds in a collection.</summary>
        public List<JObject> Stored(string collection)
        {
            // Each object is deep-cloned, so callers can change the result without touching the
            // stored data.
            lock (Server.Store)
                return Server.Store[collection].Select(o => (JObject)o.DeepClone()).ToList();
        }

        public List<JObject> HistoriesRegarding(string subject) =>
            Stored("histories").Where(h => (string)h["regarding"] == subject).ToList();

        /// <summary>The ids of a stored history's or activity's contacts, in their stored order.</summary>
        public static string[] ContactIds(JObject item) => item["contacts"].Select(c => (string)c["id"]).ToArray();

        /// <summary>
        /// Names match case-insensitively, and the result is null when no preference of that name
        /// is stored.
        /// </summary>
        public string StoredPreference(string name) =>
            (string)Stored("preferences").FirstOrDefault(p => string.Equals((string)p["name"], name, StringComparison.OrdinalIgnoreCase))?["value"];

        /// <summary>Runs the action, then puts the named preferences back as they were stored and reloads them.</summary>
        public void Restoring(IEnumerable<string> names, Action action)
        {
            // ToList captures the values now; a lazy query would only read them in the finally
            // block, after the action had changed them.
            var previous = names.Select(n => (Name: n, Value: StoredPreference(n))).ToList();
            try
            {
                action();
            }
            finally
            {
                // A previous value of null removes the preference again, and each call reloads the
                // add-in's preferences.
                foreach (var p in previous)
                    SetPreference(p.Name, p.Value);
            }
        }

        /// <summary>Runs the action with these preferences stored, then puts back what was stored before.</summary>
        public void WithPreferences(Action action, params (string Name, string Value)[] preferences) =>
            Restoring(preferences.Select(p => p.Name), () =>
            {
                // The values are set inside Restoring, so they are put back even if the action or
                // a later set fails.
                foreach (var p in preferences)
                    SetPreference(p.Name, p.Value);
                action();
            });

        /// <summary>Stores a preference on the server and reloads the add-in's preferences.</summary>
        public void SetPreference(string name, string value)
        {
            lock (Server.Store)
            {
                var preferences = Server.Store["preferences"];
                // Removing every match before adding leaves at most one entry of that name, even
                // if duplicates were stored.
                preferences.RemoveAll(p => string.Equals((string)p["name"], name, StringComparison.OrdinalIgnoreCase));
                if (value != null)
                    preferences.Add(new JObject { ["id"] = Guid.NewGuid().ToString(), ["name"] = name, ["value"] = value });
            }
            Assert.True(ServiceContainer.Current.Get<IPreferenceService>().LoadPreferences().Result);
        }

        /// <summary>What a logger has written to its file so far; with no logger, the add-in's.</summary>
        public static string LogText(Logger logger = null)
        {
            // The cast fails if the registered ILogSupport is not a LogSupport.
            logger = logger ?? ((LogSupport)ServiceContainer.Current.Get<ILogSupport>()).LogWriter;
            var log = (StreamWriter)typeof(Logger).GetField("logStream", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logger);
            // FileShare.ReadWrite lets the file be read while the logger still holds it open, and
            // only text its writer has already flushed is seen.
            using (var reader = new StreamReader(new FileStream(((FileStream)log.BaseStream).Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// For example, UserKey("X") gives "USER-1_EMAIL/ACTEMAIL/X".
        /// </summary>
        public static string UserKey(string option) => $"USER-1_EMAIL/ACTEMAIL/{option}";

        public static StandInMailItem Mail(string fromName, string fromAddress, string subject, params string[] to)
        {
            // Setting Sent to true clears the unsent flag and marks the mail read; SentOn is five
            // minutes back and ReceivedTime four.
            var mail = new StandInMailItem
            {
                Subject = subject,
                Body = "Body of " + subject,
                HTMLBody = "<p>Body of " + subject + "</p>",
                SentOn = DateTime.Now.AddMinutes(-5),
                ReceivedTime = DateTime.Now.AddMinutes(-4),
                Sent = true,
            };
            mail.SetSender(StandInAddressEntry.Smtp(fromName, fromAddress));
            // Joining with ';' matches the To setter's split, so each address becomes one SMTP
            // recipient named by its address. With no addresses there are no To recipients.
            mail.To = string.Join(";", to);
            return mail;
        }

        /// <summary>
        /// The condition is polled every 50 ms. The method returns true as soon as it holds, and
        /// false once the deadline (10 s by default) has passed.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(50);
            }
            return true;
        }

        public void Dispose()
        {
            // The add-in is shut down while the server is still up.
            Runtime.Shutdown();
            Server.Stop();
        }
    }
}
