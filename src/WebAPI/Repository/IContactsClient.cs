namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// Registered with the services; the contact calls the add-in makes are on IApiClient.
    /// </summary>
    public interface IContactsClient
    {
    }
}
