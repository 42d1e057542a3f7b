namespace ActOutlookAddIn
{
    using System;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Outlook;
    using Ribbons;

    using Act.Outlook.WebAPI;

    /// <summary>
    /// Wraps one Outlook item window and relays ribbon refresh requests for it.
    /// </summary>
    public class OutlookInspector
    {
        private const string LOG_SOURCE = nameof(OutlookInspector);
        private ILogSupport _log;

        public class InvalidateEventArgs : EventArgs
        {
            public InvalidateEventArgs(string controlID)
            {
                m_ControlID = controlID;
            }
            /// <summary>
            /// Shared add-in ribbon, so a refresh applies to the control in every window; null
            /// before the ribbon loads.
            /// </summary>
            public IRibbonUI RibbonUI
            {
                get
                {
                    return Globals.Ribbons.ActRibbon?.RibbonUI;
                }
            }

            public string ControlID
            {
                get
                {
                    return m_ControlID;
                }
            }

            private readonly string m_ControlID;
        }

        internal Inspector Inspector
        {
            get
            {
                return m_Inspector;
            }
        }

        Inspector m_Inspector;

        public event EventHandler Close;

        public event EventHandler<InvalidateEventArgs> InvalidateControl;

        private readonly MailItem m_Mail;
        private readonly AppointmentItem m_Appointment;
        private readonly ContactItem m_Contact;
        /// <summary>
        /// Typed as ContactItem despite the name.
        /// </summary>
        private readonly ContactItem m_Task;

        /// <summary>
        /// Errors are logged and swallowed so a failed refresh never reaches Outlook's event pump.
        /// </summary>
        private void OutlookInspector_InvalidateControl(object sender, InvalidateEventArgs e)
        {
            OutlookInspector outlookInspector = null;
            try
            {
                _log.LogDebug($">>OutlookInspector_InvalidateControl({e.ControlID})");
                outlookInspector = (OutlookInspector)sender;
                _log.LogDebug($"OutlookInspector_InvalidateControl({outlookInspector?.GetHashCode()}): {e.ControlID}");
                e?.RibbonUI?.InvalidateControl(e.ControlID);
                _log.LogDebug($"<<OutlookInspector_InvalidateControl({outlookInspector?.GetHashCode()})");
            }
            catch (Exception ex)
            {
                _log.LogDebug($"!!! OutlookInspector_InvalidateControl: {ex.Message}");
            }
            finally
            {
                if (outlookInspector != null) outlookInspector = null;
            }
        }

        /// <summary>
        /// Synchronous; a throwing handler is logged and prevents later subscribers from being
        /// called.
        /// </summary>
        public void RaiseInvalidateControl(string controlID)
        {
            try
            {
                _log.LogDebug($">>OutlookInspector.RaiseInvalidateControl({m_Inspector.GetHashCode()}): {controlID}");
                InvalidateControl?.Invoke(this, new InvalidateEventArgs(controlID));
                _log.LogDebug($"<<OutlookInspector.RaiseInvalidateControl({m_Inspector.GetHashCode()})");
            }
            catch (Exception e)
            {
                _log.LogDebug($"!!! OutlookInspector.RaiseInvalidateControl: {e.Message}");
            }
        }
    }
}
