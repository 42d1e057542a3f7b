/*
 * Implements ILogSupport by forwarding every call to one Logger under the fixed category string
 * HistoryRecordingOptions.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Runtime.CompilerServices;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Exceptions;
using Newtonsoft.Json;

namespace ActOutlookAddIn
{
    public class LogSupport : ILogSupport
    {
        private readonly Logger _log;
        /// <summary>
        /// Exposes the underlying Logger so callers can write to it directly.
        /// </summary>
        public Logger LogWriter
        {
            get { return _log; }
        }

        public LogSupport()
        {

            _log = new Logger();

        }

        /// <summary>
        /// A WebApiException gets one line with its status code. Other exceptions get the generic
        /// failed line, preceded by an extra line for COMException or TaskCanceledException. A null
        /// exception fails both type checks and throws NullReferenceException when its Message is
        /// read.
        /// </summary>
        public void LogError(Exception exception, [CallerMemberName] string method = "")
        {
            if (exception is WebApiException)
            {
                WebApiException wex = exception as WebApiException;

                _log.WriteDebug("HistoryRecordingOptions", $"{method} * WebApiException: {wex.StatusCode} {wex.Message}");
            }
            else
            {
                if (exception is System.Runtime.InteropServices.COMException)
                {
                    System.Runtime.InteropServices.COMException cex = exception as System.Runtime.InteropServices.COMException;

                    _log.WriteDebug("HistoryRecordingOptions", $"OutlookApplication_NewMailEx * COMException: {cex.ErrorCode} {cex.Message}");
                }

                if (exception is System.Threading.Tasks.TaskCanceledException)
                {
                    _log.WriteDebug("HistoryRecordingOptions", $"{method} @ TaskCanceledException: No Token (Task Cancelled)");
                }

                _log.WriteDebug("HistoryRecordingOptions", $"{method} @ failed: {exception.Message}");
            }
        }

        /// <summary>
        /// The caller's member name is filled in automatically, so inside PrepareApi this writes
        /// &gt;&gt;PrepareApi() and EndMethod writes &lt;&lt;PrepareApi.
        /// </summary>
        public void BeginMethod([CallerMemberName]string methodName = "")
        {
            _log.WriteDebug("HistoryRecordingOptions", $">>{methodName}()");
        }

        public void LogDebug(string message)
        {
            _log.WriteDebug("HistoryRecordingOptions", message);
        }


        public void EndMethod([CallerMemberName]string methodName = "")
        {
            _log.WriteDebug("HistoryRecordingOptions", $"<<{methodName}");
        }
    }
}
