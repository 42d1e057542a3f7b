/*
 * Checks what add-in start-up leaves behind: the clients in the shared service container, the
 * ribbon button, the single explorer window, and the user, activity type, group and preference
 * caches loaded from the server. It also checks the start-up failure written to the log. The other
 * tests cover log file naming, sign-in refused through a fresh ApiClient, the install path lookup
 * used by Synchronize Now, and cleanup of the old address book folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Repository;
using ActOutlookAddIn.Services;
using Microsoft.Office.Interop.Outlook.StandIn;
using Microsoft.Office.Tools.Ribbon.StandIn;
using Xunit;

namespace ActOutlookAddIn.Tests
{
    /// <summary>Start and sign-in.</summary>
    [Collection("AddIn")]
    public class StartTests
    {
        private readonly AddInFixture _addIn;

        public StartTests(AddInFixture addIn)
        {
            _addIn = addIn;
        }

        [Fact]
        public void StartupBuildsTheServicesLoadsTheRibbonAndTheCaches()
        {
            var container = ServiceContainer.Current;
            Assert.NotNull(container.Get<IApiClient>());
            Assert.NotNull(container.Get<IMetadataClient>());
            Assert.NotNull(container.Get<IAttachmentsClient>());
            Assert.Equal("Quick Attach to Contacts", RibbonStandIn.FindButton(_addIn.Ribbon, "QuickAttachToContacts").Label);
            // Exactly one explorer window, which holds only while other tests close every window
            // they open.
            Assert.Single(OutlookApplication.ExplorerWindows);
            Assert.Equal("user-1", container.Get<IUserService>().CurrentUserInfo.Id);
            Assert.Equal(new[] { "Call", "Meeting", "All-Day Event" }, container.Get<IActivityService>().ActivityTypes.Select(t => t.Name));
            Assert.Equal(2, container.Get<IGroupService>().Groups.Count);
            Assert.True(container.Get<IPreferenceService>().Preferences.ContainsKey("ALLOW_EMAIL_ATTACHMENTS"));

            // Started with no context current, as in Office, Startup reaches PrepareApi, which fails
            // under Mono on WPF's missing Dispatcher.Invoke(Action).
            Assert.Contains("ThisAddIn_Startup @ failed: Method not found: void System.Windows.Threading.Dispatcher.Invoke(System.Action),", AddInFixture.LogText());
        }

        [Fact]
        public void TwoLoggersMadeInTheSameSecondWriteToOneFile()
        {
            // Both are made early in one second, so they name the same file.
            while (DateTime.Now.Millisecond > 500) Thread.Sleep(10);
            var first = new Logger();
            var second = new Logger();

            second.WriteDebug(nameof(StartTests), "written by the second logger");

            // The second logger's line is read through the first logger's file, which proves they
            // share it.
            Assert.Contains("written by the second logger", AddInFixture.LogText(first));
        }

        [Fact]
        public void SignInIsRefusedWithAWrongPassword()
        {
            // The finally block puts the right password back, so later tests in the shared
            // collection can still sign in.
            try
            {
                _addIn.SaveSettings(AddInFixture.UserName, "wrong");
                // A new configuration reads the settings just saved; IsInitialized confirms they
                // were found.
                var configuration = new ActWebApiConfiguration();
                Assert.True(configuration.IsInitialized());
                var client = new ApiClient(configuration, ServiceContainer.Current.Get<ILogSupport>());
                var response = client.RefreshAuthenticationTokenAsync().Result;
                Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
                // A refused sign-in yields no token.
                Assert.Null(response.Result);
            }
            finally
            {
                _addIn.SaveSettings(AddInFixture.UserName, AddInFixture.Password);
            }
        }

        [Fact]
        public void SynchronizeNowLooksForTheSyncProgramUnderTheSavedInstallPath()
        {
            // Synchronize Now runs here up to Windows' user32; it rests on the install path the installer saved.
            Assert.Equal(Path.GetDirectoryName(typeof(AddInFixture).Assembly.Location), AddinISPAHelper.GetActInstallPath(AddinISPAHelper.ServiceProviderType.Windows));
            Assert.Null(AddinISPAHelper.GetActInstallPath(AddinISPAHelper.ServiceProviderType.Web));
        }

        [Fact]
        public void CleanupRemovesTheOldAddressBookFolderOnly()
        {
            var contacts = _addIn.Outlook.Session.Contacts;
            // Only the Suppliers subfolder survives the cleanup under Contacts.
            new OldAddressBookCleanupModule(ServiceContainer.Current.Get<ILogSupport>()).DoCleanup();
            Assert.Equal(new[] { "Suppliers" }, contacts.Folders.Cast<StandInFolder>().Select(f => f.Name));
        }
    }
}
