namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A contact named in an activity.
    /// </summary>
    public class EmbeddedActivityContact
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }
    }
}
