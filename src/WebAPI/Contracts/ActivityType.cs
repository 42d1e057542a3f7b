namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A kind of activity the user can schedule.
    /// </summary>
    public class ActivityType
    {
        public string Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The name, which is what a list shows for the type.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
