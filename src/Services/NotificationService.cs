/*
 * Shows toast notifications and a failed-to-connect form. Each toast stays in a dictionary under
 * its Key until it closes, when it is removed and disposed; the connect form is held in a field
 * and released in its Closed handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ActOutlookAddIn.Services
{
    using ActOutlookAddIn.Dialogs;

    public class NotificationService : INotificationService
    {
        private readonly Dictionary<string, Form> _notifications = new Dictionary<string, Form>();
        private FailedToConnectMessageForm _unableToConnectForm;

        public void ShowNotification(string title, string message)
        {
            var form = new ToastForm(title, message) { TopMost = true };
            form.FormClosed += this.Form_FormClosed;
            // Dictionary.Add throws if a toast with the same Key is still open, after the form was
            // already built and hooked to FormClosed.
            this._notifications.Add(form.Key, form);
            form.ShowNotifications();
        }

        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Senders that are not ToastForm are ignored, so nothing is removed or disposed.
            if (!(sender is ToastForm toastForm))
            {
                return;
            }

            this._notifications.Remove(toastForm.Key);
            toastForm.Dispose();
        }

        public void ShowUnableToConnectNotification()
        {
            // Each call makes a new form and overwrites the field; an earlier form still open
            // keeps its own handler and is disposed when it closes.
            this._unableToConnectForm = new FailedToConnectMessageForm();
            this._unableToConnectForm.Closed += this._unableToConnectForm_Closed;
            this._unableToConnectForm.Show();
        }

        private void _unableToConnectForm_Closed(object sender, EventArgs e)
        {
            // Unhook the handler from the form that closed before disposing it, then clear the
            // field if it still holds that form, so a later call starts fresh.
            var form = (FailedToConnectMessageForm)sender;
            form.Closed -= this._unableToConnectForm_Closed;
            form.Dispose();
            if (this._unableToConnectForm == form) this._unableToConnectForm = null;
        }
    }
}
