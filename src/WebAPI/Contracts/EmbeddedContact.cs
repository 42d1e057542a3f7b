namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A contact named in a history.
    /// </summary>
    public class EmbeddedContact
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }
}
