/*
 * Locates an external sync program under an install path and drives it with Win32 window messages.
 * The constructor decides once whether the executable exists. StartSync then looks for the
 * program's dialog window by class name, launches the program when no window is found, and posts
 * the chosen command ID to the window. LaunchSync refreshes the shared _windowHandle field after
 * launch, and StartSync reads it straight afterwards to decide whether to post. Errors are caught
 * and only logged, so callers get no failure signal.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Act.Outlook.WebAPI;
using ActOutlookAddIn.Services;

namespace ActOutlookAddIn
{
    public class AddinISPAHelper
    {
        private const string LOG_SOURCE = "AddinISPAHelper";
        private ILogSupport _log;

        private const string SYNC_PROCESS_PATH = @"Integration Services Patch for Act!\ISPA.EXE";
        /// <summary>
        /// Milliseconds passed to WaitForInputIdle, so the wait lasts at most five seconds.
        /// </summary>
        private const int WAIT_FOR_SYNC_PROCESS_IDLE = 5000;

        private const int WM_USER = 0x0400; // 1024
        /// <summary>
        /// Message posted to the dialog window: wParam carries one of the command IDs below and
        /// lParam carries ACT_VERSION.
        /// </summary>
        private const int WM_ISPA_MSG = 2618;

        private const uint ACT_VERSION = 2592;

        // command IDs, which correspond to those used in Integration Services Patch for Act!
        public const uint RELOAD_SETTINGS = 0;
        /// <summary>
        /// Sent as wParam; StartSync sends OUTLOOK_SYNC or GOOGLE_SYNC and falls back to
        /// RELOAD_SETTINGS for any other request value.
        /// </summary>
        public const uint OUTLOOK_SYNC = 1;
        public const uint GOOGLE_SYNC = 2;
        public const uint HALT_SYNC = 3;
        public const uint VERIFY_URL = 4;

        /// <summary>
        /// ANSI FindWindow returns 0 when no top-level window has the given class name, and this
        /// class treats 0 as not running.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowA", SetLastError = true)]
        private static extern int FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.dll", SetLastError = true)]
        public static extern int SendMessageTimeout(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam, uint fuFlags, uint timeout, IntPtr lpdwResult);

        public enum ServiceProviderType
        {
            Windows = 0,
            Web = 1
        }

        public enum SyncRequestType
        {
            Outlook = 0,
            Google = 1
        }

        /// <summary>
        /// Both are set once in the constructor; the path stays null when the executable is not
        /// found.
        /// </summary>
        private readonly bool _syncIsAvailable = false;
        private readonly string _syncProcessFullPath = null;
        /// <summary>
        /// 0 means no dialog window was found on the last lookup.
        /// </summary>
        private int _windowHandle = 0;

        public AddinISPAHelper(ServiceProviderType serviceProviderType)
        {
            _log = ServiceContainer.Current.Get<ILogSupport>();

            _syncIsAvailable = SyncIsAvailable(serviceProviderType, out _syncProcessFullPath);

            _log.LogDebug(_syncIsAvailable ? $"AddinISPAHelper * SyncIsAvailable[{_syncProcessFullPath}]" : "!!! AddinISPAHelper * Sync NOT FOUND (not installed?)");
        }

        /// <summary>
        /// Example: SyncRequestType.Google picks GOOGLE_SYNC (2) and target Google; an undefined
        /// enum value keeps RELOAD_SETTINGS (0) and Unknown.
        /// </summary>
        public void StartSync(SyncRequestType syncRequestType)
        {
            try
            {
                _log.LogDebug(">>StartSync");

                string syncTarget = "Unknown";
                uint syncCommandVal = RELOAD_SETTINGS;
                string syncCommandText = nameof(RELOAD_SETTINGS);
                string syncStatusText = string.Empty;

                switch (syncRequestType)
                {
                    case SyncRequestType.Outlook: { syncTarget = "Outlook"; syncCommandVal = OUTLOOK_SYNC; syncCommandText = nameof(OUTLOOK_SYNC); break; }
                    case SyncRequestType.Google: { syncTarget = "Google"; syncCommandVal = GOOGLE_SYNC; syncCommandText = nameof(GOOGLE_SYNC); break; }
                }

                _log.LogDebug($"StartSync * syncTarget {syncTarget} command {syncCommandText} ({syncCommandVal})");

                // if sync is currently running, window handle will be present
                _windowHandle = FindWindow("ActISPADlg", null);

                _log.LogDebug($"StartSync * windowHandle={_windowHandle}");

                if (_syncIsAvailable)
                {
                    // Short-circuit evaluation calls LaunchSync only when no window was found. If
                    // it fails, the handle stays 0 and the failure text is logged. If it succeeds
                    // it has already refreshed _windowHandle, so the next check can post at once;
                    // if the window still cannot be found, nothing is posted and the status text
                    // stays empty.
                    if (_windowHandle == 0 && !LaunchSync(syncRequestType))
                    {
                        _log.LogDebug("StartSync * tried to launch sync");
                        syncStatusText = $"Failed launching external contacts/calendar sync ({syncTarget})";
                    }

                    if (_windowHandle != 0)
                    {
                        _log.LogDebug($"StartSync * sending command {syncCommandText}");
                        // PostMessage queues the message and returns without waiting for the
                        // dialog; a nonzero result means it was queued.
                        int r = PostMessage((IntPtr)_windowHandle, WM_ISPA_MSG, (IntPtr)syncCommandVal, (IntPtr)ACT_VERSION);
                        _log.LogDebug($"StartSync * command result {r}");

                        syncStatusText = $"Sent sync command {syncCommandText} to {syncTarget}";
                    }
                }
                else
                {
                    syncStatusText = "Sync application not found";
                }

                _log.LogDebug($"StartSync * {syncStatusText}");

                _log.LogDebug("<<StartSync");
            }
            catch (Exception ex)
            {
                _log.LogDebug($"!!! StartSync * failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Builds the arguments (Outlook gives -icon -user=o), starts the executable in its own
        /// folder, waits until it is idle for input, then searches for its window. Disposing the
        /// Process releases only the handle, and the program keeps running. Returns true once the
        /// program went idle, even if FindWindow still returns 0; a timeout or an exception from
        /// Start or WaitForInputIdle yields false.
        /// </summary>
        private bool LaunchSync(SyncRequestType syncRequestType)
        {
            bool launched = false;

            try
            {
                _log.LogDebug(">>LaunchSync");

                string f = "-icon";
                switch (syncRequestType)
                {
                    case SyncRequestType.Outlook: { f = string.Join(" ", f, "-user=o"); break; }
                    case SyncRequestType.Google: { f = string.Join(" ", f, "-user=g"); break; }
                }

                bool gotProcessIdle = false;

                _log.LogDebug($"LaunchSync * starting process {_syncProcessFullPath} {f}");

                // create new process and run it
                using (Process syncProcess = new Process())
                {
                    syncProcess.StartInfo.FileName = _syncProcessFullPath;
                    syncProcess.StartInfo.Arguments = f;
                    syncProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(_syncProcessFullPath);
                    syncProcess.StartInfo.CreateNoWindow = false;

                    syncProcess.Start();

                    _log.LogDebug("LaunchSync * waiting for process idle");
                    gotProcessIdle = syncProcess.WaitForInputIdle(WAIT_FOR_SYNC_PROCESS_IDLE);
                }

                if (gotProcessIdle)
                {
                    _log.LogDebug($"LaunchSync * got idle, finding window");
                    _windowHandle = FindWindow("ActISPADlg", null);

                    launched = true;

                    _log.LogDebug($"LaunchSync * windowHandle={_windowHandle}, launched={launched}");
                }
                else
                {
                    _log.LogDebug($"LaunchSync * not idle by {WAIT_FOR_SYNC_PROCESS_IDLE} seconds");
                }

                _log.LogDebug("<<LaunchSync");
            }
            catch (Exception ex)
            {
                _log.LogDebug($"!!! LaunchSync * failed: {ex.Message}");
            }

            return launched;
        }

        /// <summary>
        /// If the install path lookup returns null, the empty string makes Path.Combine yield the
        /// bare relative SYNC_PROCESS_PATH, so File.Exists checks it against the current directory.
        /// </summary>
        private bool SyncIsAvailable(ServiceProviderType serviceProviderType, out string syncProcessFullPath)
        {
            bool found = false;
            syncProcessFullPath = null;

            try
            {
                _log.LogDebug(">>SyncIsAvailable");

                String s = Path.Combine(GetActInstallPath(serviceProviderType) ?? string.Empty, SYNC_PROCESS_PATH);

                if ((found = File.Exists(s)))
                    syncProcessFullPath = s;

                _log.LogDebug($"<<SyncIsAvailable * found? {found}");
            }
            catch (Exception ex)
            {
                _log.LogDebug($"SyncIsAvailable * {ex.Message}");
            }

            return found;
        }

        public static string GetActInstallPath(ServiceProviderType serviceProviderType)
        {
            // Windows and Web select different subkeys, and the value named InstallPath is read
            // through Utilities.HKLMSOFTWARE_KeyValue; SyncIsAvailable guards against a null
            // result.
            string subPath = serviceProviderType == ServiceProviderType.Windows ? @"Act\Install" : @"ACT Premium for Web Outlook Integration";
            return Utilities.HKLMSOFTWARE_KeyValue(subPath, "InstallPath");
        }
    }
}
