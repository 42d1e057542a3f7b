/*
 * Wraps one Outlook Inspector window: it keeps the window's current item cast by type, turns the
 * window's close into a managed Close event and routes ribbon refresh requests.
 * RaiseInvalidateControl raises InvalidateControl, and the wrapper's self-subscribed handler then
 * invalidates that control on the ActRibbon ribbon. On close the wrapper removes its subscriptions
 * before raising Close. All its handlers log and swallow exceptions rather than letting them reach
 * Outlook.
 */
namespace ActOutlookAddIn
{
    using System;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Outlook;

    using Act.Outlook.WebAPI;

    public class OutlookInspector
    {
        private const string LOG_SOURCE = nameof(OutlookInspector);
        private ILogSupport _log;

        /// <summary>
        /// Same shape as the explorer's args: the ribbon is read each time RibbonUI is accessed,
        /// not stored, and is null while ActRibbon is absent.
        /// </summary>
        public class InvalidateEventArgs : EventArgs
        {
            public InvalidateEventArgs(string controlID)
            {
                m_ControlID = controlID;
            }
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

        /// <summary>
        /// The window this wrapper belongs to; its hash code tags the log lines for this window.
        /// </summary>
        Inspector m_Inspector;

        public event EventHandler Close;

        public event EventHandler<InvalidateEventArgs> InvalidateControl;

        /// <summary>
        /// Each of these fields holds the current item when it is of that field's type and null
        /// otherwise.
        /// </summary>
        private readonly MailItem m_Mail;
        private readonly AppointmentItem m_Appointment;
        private readonly ContactItem m_Contact;
        private readonly ContactItem m_Task;

        /// <summary>
        /// Wraps the window, keeps its item by type and follows its close event.
        /// </summary>
        public OutlookInspector(Inspector inspector)
        {
            _log = Services.ServiceContainer.Current.Get<ILogSupport>();
            // The cast below goes to the events interface because Inspector also has a Close
            // method.
            m_Inspector = inspector;
            // The item is read only here, so these fields do not follow later changes to
            // CurrentItem.
            object item = m_Inspector.CurrentItem;
            m_Mail = item as MailItem;
            m_Appointment = item as AppointmentItem;
            m_Contact = item as ContactItem;
            m_Task = item as ContactItem;
            ((InspectorEvents_10_Event)m_Inspector).Close += OutlookInspector_Close;
            // Self-subscription that does the ribbon refresh requested through
            // RaiseInvalidateControl.
            InvalidateControl += OutlookInspector_InvalidateControl;
        }

        /// <summary>
        /// Unhooks Outlook's event before raising Close, so a closed window holds no handlers.
        /// </summary>
        private void OutlookInspector_Close()
        {
            try
            {
                _log.LogDebug($">>OutlookInspector_Close({m_Inspector.GetHashCode()})");
                ((InspectorEvents_10_Event)m_Inspector).Close -= OutlookInspector_Close;
                // Dropping the self-subscription stops ribbon refreshes through this wrapper after
                // close.
                InvalidateControl -= OutlookInspector_InvalidateControl;
                // Raised last, so the owner can release this wrapper once nothing is attached to
                // the window.
                Close?.Invoke(this, EventArgs.Empty);
                _log.LogDebug($"<<OutlookInspector_Close({m_Inspector.GetHashCode()})");
            }
            catch (Exception e)
            {
                _log.LogDebug($"!!! OutlookInspector_Close: {e.Message}");
            }
        }

        private void OutlookInspector_InvalidateControl(object sender, InvalidateEventArgs e)
        {
            OutlookInspector outlookInspector = null;
            try
            {
                _log.LogDebug($">>OutlookInspector_InvalidateControl({e.ControlID})");
                // The sender is the wrapper that raised the event; a sender of any other type
                // throws, and the throw is logged.
                outlookInspector = (OutlookInspector)sender;
                _log.LogDebug($"OutlookInspector_InvalidateControl({outlookInspector?.GetHashCode()}): {e.ControlID}");
                // Makes the ribbon query that control's state again; skipped when the ribbon is
                // absent.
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

        public void RaiseInvalidateControl(string controlID)
        {
            try
            {
                _log.LogDebug($">>OutlookInspector.RaiseInvalidateControl({m_Inspector.GetHashCode()}): {controlID}");
                // Fresh args per call, so the ribbon is looked up when the event is invoked.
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
