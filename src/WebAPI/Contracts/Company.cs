namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A company of the CRM; its contacts come from ICompaniesClient.
    /// </summary>
    public class Company
    {
        public string Id { get; set; }

        /// <summary>
        /// Shown by the dialogs' lists (DisplayMemberPath).
        /// </summary>
        public string Name { get; set; }
    }
}
