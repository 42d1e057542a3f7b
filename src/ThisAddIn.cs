using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

using Act.Outlook.WebAPI;
using ActOutlookAddIn.Services;

namespace ActOutlookAddIn
{
    /// <summary>
    /// The add-in's start: wraps Outlook, builds the services and signs in with the saved
    /// settings; the ribbon is enabled only when the sign-in and the caches succeed.
    /// </summary>
    public partial class ThisAddIn
    {
        internal OutlookApplication outlookApplicationWrapper;
        private AddinAPIHelper _addinApiHelper;
        private ILogSupport _log;

        private async void ThisAddIn_Startup(object sender, EventArgs e)
        {
            try
            {
                _log = ServiceContainer.Current.Get<ILogSupport>();
                _log.BeginMethod();
                outlookApplicationWrapper = new OutlookApplication(this.Application);
                _addinApiHelper = new AddinAPIHelper();
                if (_addinApiHelper.IsConfigurationSetup())
                {
                    // Office starts add-ins with no context current; PrepareApi keeps this
                    // scheduler as the UI's.
                    if (SynchronizationContext.Current == null)
                        SynchronizationContext.SetSynchronizationContext(new System.Windows.Forms.WindowsFormsSynchronizationContext());
                    Globals.Ribbons.ActRibbon.Enabled = await _addinApiHelper.PrepareApi(TaskScheduler.FromCurrentSynchronizationContext(), Dispatcher.CurrentDispatcher);
                }
                _log.EndMethod();
            }
            catch (Exception ex)
            {
                _log.LogError(ex);
            }
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            try
            {
                _addinApiHelper?.Shutdown();
            }
            catch (Exception ex)
            {
                _log.LogError(ex);
            }
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new EventHandler(ThisAddIn_Startup);
            this.Shutdown += new EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
