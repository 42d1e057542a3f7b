/*
 * Wraps one Outlook Explorer window, logs its folder and selection changes and turns its close
 * into a managed Close event. Callers ask for a ribbon refresh through RaiseInvalidateControl,
 * which raises InvalidateControl. The wrapper's own handler, subscribed in the constructor, then
 * invalidates that control on the ActRibbon ribbon. On close the wrapper first removes its Outlook
 * subscriptions and its self-subscription, then raises Close so the owner can drop it. Handlers
 * log and swallow their exceptions, so a failure never propagates back into Outlook.
 */
namespace ActOutlookAddIn
{
    using System;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.Outlook;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using Office = Microsoft.Office.Core;

    using Act.Outlook.WebAPI;

    public class OutlookExplorer
    {
        private const string LOG_SOURCE = nameof(OutlookExplorer);
        private ILogSupport _log;

        /// <summary>
        /// Carries the id of the control to invalidate; the ribbon is read each time RibbonUI is
        /// accessed, not stored, so it is null while Globals.Ribbons.ActRibbon is absent.
        /// </summary>
        public class InvalidateEventArgs : EventArgs
        {
            public InvalidateEventArgs(string controlID)
            {
                m_ControlID = controlID;
            }
            public Office.IRibbonUI RibbonUI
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
        /// <summary>
        /// The window this wrapper belongs to; its hash code tags the log lines so entries for
        /// different windows can be told apart.
        /// </summary>
        private Explorer m_Explorer;
        /// <summary>
        /// Raised when Outlook closes the window, after this wrapper's Outlook handlers are
        /// removed.
        /// </summary>
        public event EventHandler Close;
        public event EventHandler<InvalidateEventArgs> InvalidateControl;

        /// <summary>
        /// Wraps the window and follows its folder, selection and close events.
        /// </summary>
        public OutlookExplorer(Explorer explorer)
        {
            _log = Services.ServiceContainer.Current.Get<ILogSupport>();
            // The casts below go to the events interface because Explorer also has a Close method,
            // which would otherwise hide the Close event.
            m_Explorer = explorer;
            ((ExplorerEvents_10_Event)m_Explorer).Close += OutlookExplorer_Close;
            ((ExplorerEvents_10_Event)m_Explorer).FolderSwitch += OutlookExplorer_FolderSwitch;
            ((ExplorerEvents_10_Event)m_Explorer).SelectionChange += OutlookExplorer_SelectionChange;
            // Self-subscription: until close, raising InvalidateControl reaches this handler,
            // which does the ribbon refresh, and any other subscribers run as well.
            InvalidateControl += OutlookExplorer_InvalidateControl;
        }

        /// <summary>
        /// Unhooks Outlook's events before raising Close, so a closed window holds no handlers.
        /// </summary>
        private void OutlookExplorer_Close()
        {
            try
            {
                _log.LogDebug($">>OutlookExplorer_Close({m_Explorer.GetHashCode()})");
                ((ExplorerEvents_10_Event)m_Explorer).Close -= OutlookExplorer_Close;
                ((ExplorerEvents_10_Event)m_Explorer).FolderSwitch -= OutlookExplorer_FolderSwitch;
                ((ExplorerEvents_10_Event)m_Explorer).SelectionChange -= OutlookExplorer_SelectionChange;
                // Once this handler is removed, a later RaiseInvalidateControl reaches only
                // outside subscribers, if any.
                InvalidateControl -= OutlookExplorer_InvalidateControl;
                // Raised after unhooking, so a handler that releases this wrapper leaves nothing
                // attached to the Outlook window.
                Close?.Invoke(this, EventArgs.Empty);
                _log.LogDebug($"<<OutlookExplorer_Close({m_Explorer.GetHashCode()})");
            }
            catch (Exception e)
            {
                _log.LogDebug($"!!! OutlookExplorer_Close: {e.Message}");
            }
        }

        private void OutlookExplorer_FolderSwitch()
        {
            // Diagnostics only: the folder name is logged and no state changes.
            try
            {
                _log.LogDebug($">>OutlookExplorer_FolderSwitch({m_Explorer.GetHashCode()})");
                _log.LogDebug($"OutlookExplorer_FolderSwitch: CurrentFolder.Name = {m_Explorer.CurrentFolder.Name}");
                _log.LogDebug($"<<OutlookExplorer_FolderSwitch({m_Explorer.GetHashCode()})");
            }
            catch (Exception e)
            {
                _log.LogDebug($"!!! OutlookExplorer_FolderSwitch: {e.Message}");
            }
        }

        void OutlookExplorer_SelectionChange()
        {
            // Diagnostics only: the selection count is logged.
            try
            {
                _log.LogDebug($">>OutlookExplorer_SelectionChange({m_Explorer.GetHashCode()})");
                _log.LogDebug($"OutlookExplorer_SelectionChange: Select.Count = {m_Explorer.Selection.Count}");
                _log.LogDebug($"<<OutlookExplorer_SelectionChange({m_Explorer.GetHashCode()})");
            }
            catch (Exception e)
            {
                _log.LogDebug($"!!! OutlookExplorer_SelectionChange: {e.Message}");
            }
        }

        private void OutlookExplorer_InvalidateControl(object sender, InvalidateEventArgs e)
        {
            OutlookExplorer outlookExplorer = null;
            try
            {
                _log.LogDebug($">>OutlookExplorer_InvalidateControl({e.ControlID})");
                // The sender is the wrapper that raised the event; a sender of any other type
                // throws here, and the throw is logged.
                outlookExplorer = (OutlookExplorer)sender;
                _log.LogDebug($"OutlookExplorer_InvalidateControl({outlookExplorer?.GetHashCode()})");
                // Invalidating makes the ribbon query that control's state again; nothing happens
                // when the ribbon is absent.
                e?.RibbonUI?.InvalidateControl(e.ControlID);
                _log.LogDebug($"<<OutlookExplorer_InvalidateControl({e.ControlID})");
            }
            catch (Exception ex)
            {
                _log.LogDebug($"!!! OutlookExplorer_InvalidateControl: {ex.Message}");
            }
            finally
            {
                if (outlookExplorer != null) outlookExplorer = null;
            }
        }

        public void RaiseInvalidateControl(string controlID)
        {
            try
            {
                _log.LogDebug($">>OutlookExplorer_RaiseInvalidateControl({m_Explorer.GetHashCode()}): {controlID}");
                // Each call builds fresh args, so the ribbon is looked up when the event is
                // invoked.
                InvalidateControl?.Invoke(this, new InvalidateEventArgs(controlID));
                _log.LogDebug($"<<OutlookExplorer_RaiseInvalidateControl({m_Explorer.GetHashCode()})");
            }
            catch (Exception e)
            {
                _log.LogDebug($"OutlookExplorer_RaiseInvalidateControl: {e.Message}");
            }
        }

        public Explorer Explorer
        {
            get
            {
                return m_Explorer;
            }
        }

        public Folder CurrentFolder
        {
            get
            {
                // Null when the current folder is not a Folder object.
                return m_Explorer.CurrentFolder as Outlook.Folder;
            }
        }

        internal Selection Selection
        {
            get
            {
                return m_Explorer.Selection;
            }
        }
    }
}
