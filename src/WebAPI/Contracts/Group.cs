namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A group of the CRM; its contacts come from IGroupsClient.
    /// </summary>
    public class Group
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }
}
