/*
 * Declares three plain enumerations: a To, BCC or CC target, a search criterion, and a view mode.
 */
namespace ActOutlookAddIn.Dialogs
{
    internal enum EmailTarget
    {
        To,
        BCC,
        CC
    }

    public enum SearchBy
    {
        Name,
        Email,
        Company,
        Group
    }

    public enum ViewMode
    {
        Unset,
        EmailCompose,
        ContactPicker
    }
}
