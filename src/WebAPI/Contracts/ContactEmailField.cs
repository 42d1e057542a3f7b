namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A contact field that holds an email address, as the metadata of the database lists it.
    /// </summary>
    public class ContactEmailField
    {
        /// <summary>
        /// The field name, as used in a $filter.
        /// </summary>
        public string name { get; set; }
    }
}
