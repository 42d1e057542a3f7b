namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// Registered as IContactsClient; the contact calls the add-in makes are on ApiClient.
    /// </summary>
    public class ContactsClient : WebApiClientBase, IContactsClient
    {
        public ContactsClient(ActWebApiConfiguration configuration, ILogSupport logSupport)
            : base(configuration, logSupport)
        {
        }
    }
}
