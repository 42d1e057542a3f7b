namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A file attached to a history. The server answers an upload with the attachment's id, file
    /// name and size; nothing here reads them.
    /// </summary>
    public class Attachment
    {
    }
}
