/*
 * Sets up one shared web API configuration and client, then at startup refreshes the bearer token.
 * Depending on the HTTP status, it loads the service caches, starts the external integration
 * program with a relogin argument, or shows an unable-to-connect notification. The constructor
 * must run before PrepareApi or IsConfigurationSetup, because it starts the service container and
 * fills the static fields that other code reads; each new instance replaces them. PrepareApi
 * returns true only when the token request answered OK and the cache loads finished without
 * throwing, and it logs failures rather than rethrowing them.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using System.IO;

using ActOutlookAddIn.Services;

using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Repository;
using Act.Outlook.WebAPI.Contracts;

namespace ActOutlookAddIn
{
    public class AddinAPIHelper
    {
        private static TaskScheduler _uiScheduler = null;

        /// <summary>
        /// Win32 GetCurrentThreadId returns the operating system's id for the calling thread, which
        /// is not the managed thread id.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "GetCurrentThreadId", ExactSpelling = true)]
        public static extern int GetCurrentWin32ThreadId();

        /// <summary>
        /// These are static, so all instances and callers share one configuration, client and
        /// token; within this class only the constructor assigns them.
        /// </summary>
        public static ActWebApiConfiguration ApiConfiguration;
        public static IApiClient ApiClient;
        public static CancellationToken CancellationToken;

        public AddinAPIHelper()
        {
            ApiConfiguration = new ActWebApiConfiguration();

            // Startup receives the configuration before the client lookup on the next line, which
            // reads ServiceContainer.Current.
            ServiceContainer.Startup(ApiConfiguration);

            ApiClient = ServiceContainer.Current.Get<IApiClient>();

            // Create a CancellationToken instance with a value of false
            CancellationToken = new CancellationToken(false);
        }

        public bool IsConfigurationSetup()
        {
            // Reads the static configuration, so calling this before any instance is constructed
            // throws NullReferenceException.
            return ApiConfiguration.IsInitialized();
        }

        private DateTimeOffset _mostRecentContactCreated = DateTimeOffset.MinValue;

        /// <summary>
        /// The scheduler is only kept in a static field; the dispatcher runs the notification and
        /// relogin launch synchronously on its own thread.
        /// </summary>
        public async Task<bool> PrepareApi(TaskScheduler scheduler, Dispatcher dispatcher)
        {
            bool success = false;

            ServiceContainer container = ServiceContainer.Current;
            ILogSupport logger = container.Get<ILogSupport>();

            IApiClient client = ServiceContainer.Current.Get<IApiClient>();

            try
            {
                logger.BeginMethod(); // PrepareApi

                #region Housekeeping module

                var module = new OldAddressBookCleanupModule(logger);
                // Cleanup runs before the token request, so it happens even when the server is
                // unreachable. If it throws, the catch below logs the error, no token is requested
                // and false is returned.
                module.DoCleanup();

                #endregion

                _uiScheduler = scheduler;

                logger.LogDebug("PrepareApi @ Get BearerToken");

                var tokenResponse = await client.RefreshAuthenticationTokenAsync();

                logger.LogDebug($"Token_Response_Status_Code_{tokenResponse.StatusCode}");

                switch (tokenResponse.StatusCode)
                {
                    case HttpStatusCode.OK:

                        // Test Internet Connection and Email Server Status
                        client.Connected = true;

                        client.Configuration.BearerToken = tokenResponse.Result;

                        // If any load in RefreshCaches throws, the catch below logs it and success
                        // stays false, although Connected is already true.
                        await RefreshCaches();

                        success = true;

                        break;

                    case HttpStatusCode.Unauthorized:

                        // Launch password change dialog/form in WPF dispatcher
                        LaunchPasswordChangeDialog(dispatcher);

                        // Returns false at once; Connected is cleared only after the relogin
                        // process has been started.
                        client.Connected = false;

                        return false;

                    case HttpStatusCode.Forbidden:

                    case HttpStatusCode.NotFound:

                    case HttpStatusCode.InternalServerError:

                        // Test Internet Connection and Email Server Status
                        client.Connected = false;

                        dispatcher.Invoke(() =>
                        {
                            INotificationService notify = ServiceContainer.Current.Get<INotificationService>();
                            notify.ShowUnableToConnectNotification();
                        });

                        break;

                    default:

                        // Other codes are cast to their numeric value: for 503, scode is 503, so
                        // Connected is cleared and the notification shown; for 302, nothing
                        // changes and false is returned. If the conversion throws, scode stays
                        // Int32.MinValue, which is below 400 and takes the quiet path.
                        int scode = Int32.MinValue;

                        try
                        {
                            scode = Convert.ToInt32(tokenResponse.StatusCode);
                        }
                        catch (Exception ex)
                        {
                            logger.LogDebug(ex.Message);
                        }

                        if (scode >= 400)
                        {
                            // Test Internet Connection and Email Server Status
                            client.Connected = false;

                            dispatcher.Invoke(() =>
                            {
                                INotificationService notify = ServiceContainer.Current.Get<INotificationService>();
                                notify.ShowUnableToConnectNotification();
                            });
                        }

                        break;
                }

            }
            catch (Exception ex)
            {
                logger.LogError(ex);
            }

            logger.EndMethod(); // PrepareApi

            return success;
        }

        /// <summary>
        /// Starts the integration executable, found under the path from
        /// AddinISPAHelper.GetActInstallPath, with the argument relog and does not wait for it. A
        /// null install path makes Path.Combine throw inside Invoke; Dispatcher.Invoke passes that
        /// exception back here, where it is logged.
        /// </summary>
        private void LaunchPasswordChangeDialog(Dispatcher dispatcher)
        {
            ILogSupport log = ServiceContainer.Current.Get<ILogSupport>();

            try
            {
                dispatcher.Invoke(() =>
                {
                    string installPath = AddinISPAHelper.GetActInstallPath(AddinISPAHelper.ServiceProviderType.Windows);
                    string exeFullPath = Path.Combine(installPath, "Act!.integration.exe");

                    ProcessStartInfo actIntegratorProcessInfo = new ProcessStartInfo()
                    {
                        FileName = exeFullPath,
                        Arguments = "relog"
                    };

                    Process.Start(actIntegratorProcessInfo);
                });
            }
            catch (Exception ex)
            {
                log.LogError(ex);
            }
        }

        public bool Connected { get; set; }

        /// <summary>
        /// Runs the test routines, then loads users, preferences, history types, activity types and
        /// groups strictly one after another. ConfigureAwait(false) lets these continuations resume
        /// off the caller's context, while PrepareApi, which awaits without it, resumes on its own.
        /// </summary>
        private async Task RefreshCaches()
        {
            ServiceContainer container = ServiceContainer.Current;
            ILogSupport logger = container.Get<ILogSupport>();

            IApiClient client = container.Get<IApiClient>();

            // Logged because the test CSV paths are resolved relative to this directory.
            logger.LogDebug(Directory.GetCurrentDirectory());

            // Testing section
            var contactTesting = new ContactTesting(logger);
            // Runs synchronously and blocks on each HTTP call before any cache loads; with no CSV
            // files present it does nothing.
            contactTesting.RunMethods(client);

            IUserService userService = container.Get<IUserService>();
            await userService.LoadUserInfos().ConfigureAwait(false);

            IPreferenceService preferenceService = container.Get<IPreferenceService>();
            await preferenceService.LoadPreferences().ConfigureAwait(false);

            IActivityService activityService = container.Get<IActivityService>();
            await activityService.LoadHistoryType2s().ConfigureAwait(false);
            await activityService.LoadActivityTypes().ConfigureAwait(false);

            IGroupService groupService = container.Get<IGroupService>();
            // The static token was built with false, so it can never be cancelled.
            await groupService.LoadGroups(CancellationToken).ConfigureAwait(false);
        }

        public void Shutdown()
        {
            ServiceContainer container = ServiceContainer.Current;
            ILogSupport logger = container.Get<ILogSupport>();

            logger.LogDebug("Shutdown");
        }

    }
}
