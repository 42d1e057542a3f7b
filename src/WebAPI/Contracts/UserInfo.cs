namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A user of the CRM.
    /// </summary>
    public class UserInfo
    {
        public string Id { get; set; }

        /// <summary>
        /// The sign-in name.
        /// </summary>
        public string Username { get; set; }
    }
}
