/*
 * Declares how callers show a titled message or a dedicated unable-to-connect notice.
 */
namespace ActOutlookAddIn.Services
{
    public interface INotificationService
    {
        void ShowNotification(string title, string message);
        void ShowUnableToConnectNotification();
    }
}
