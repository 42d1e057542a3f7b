namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A contact record of the CRM.
    /// </summary>
    public class Contact
    {
        public string Id { get; set; }

        public string FullName { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EmailAddress { get; set; }

        /// <summary>
        /// The company name as text.
        /// </summary>
        public string Company { get; set; }

        public string JobTitle { get; set; }

        public string BusinessPhone { get; set; }

        public string BusinessExtension { get; set; }

        public string MobilePhone { get; set; }

        public string FaxPhone { get; set; }

        public string Website { get; set; }

        public Address BusinessAddress { get; set; }

        public bool? IsPrivate { get; set; }

        /// <summary>
        /// True when the contact is the record of a CRM user.
        /// </summary>
        public bool? IsUser { get; set; }
    }
}
