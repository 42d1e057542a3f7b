using System;
using System.Threading;
using System.IO;
using System.Configuration;

using System.Runtime.InteropServices;

namespace ActOutlookAddIn
{
    /// <summary>
    /// Plain data holder; nothing here fills or reads its fields.
    /// </summary>
    public class LogEntry
    {
        public int managedThreadId;
        public int currentWin32ThreadId;
        public bool isThreadPoolThread;
        public bool isBackground;
        public ApartmentState apartmentState;
        public string source;
        public string text;

        public LogEntry(){}
    }
    public class Logger
    {
        /// <summary>
        /// Native id of the calling thread, logged alongside the managed id so entries can be
        /// matched to native thread views.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "GetCurrentThreadId",
            ExactSpelling = true)]
        public static extern int GetCurrentWin32ThreadId();

        private bool _logging = false;
        private readonly StreamWriter logStream;

        /// <summary>
        /// Logging defaults to on; only an explicit value other than "true" turns it off.
        /// </summary>
        public Logger ()
		{
			// Retrieve the DebugLog application setting.
            string logSetting =  ConfigurationManager.AppSettings["DebugLog"];

            // Logging is on when the setting is missing or set to true
            _logging = logSetting == null || logSetting.ToLower() == "true";
            if (_logging)
            {
                string myDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"ActOutlookAddIn");
                if (!Directory.Exists(myDir))
                {
                    Directory.CreateDirectory(myDir);
                }
                // One file per Logger instance, named by creation time to the second, so two
                // loggers made in the same second share a file: each opens it for appending only
                // and lets the other write to it.
                string logFilePath = Path.Combine(myDir, DateTime.Now.ToString("yyyyMMddHHmmss") + ".log");
                logStream = new StreamWriter(new FileStream(logFilePath, FileMode.Append, System.Security.AccessControl.FileSystemRights.AppendData, FileShare.ReadWrite, 4096, FileOptions.None));
            }
        }
        /// <summary>
        /// Does nothing when logging is off, where logStream is null.
        /// </summary>
        public void WriteDebug (string source, string text)
        {
            if (_logging)
            {
                string message = string.Format("{0}, {1} * {2}, ManagedThreadId: {3} [0x{4}], IsThreadPoolThread: {5}, IsBackground: {6}, ApartmentState: {7}", 
                    DateTime.Now.ToString("O"),
                    source,
                    text, 
                    Thread.CurrentThread.ManagedThreadId, 
                    GetCurrentWin32ThreadId().ToString("x4"),
                    Thread.CurrentThread.IsThreadPoolThread, 
                    Thread.CurrentThread.IsBackground,
                    Thread.CurrentThread.ApartmentState);

                logStream.WriteLine(message);
                // Flushed each write so entries survive if the host process ends abruptly.
                logStream.Flush();
            }
        }
    }
}
