namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A named setting stored for the signed-in user.
    /// </summary>
    public class Preference
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
