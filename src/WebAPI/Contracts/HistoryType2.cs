namespace Act.Outlook.WebAPI.Contracts
{
    /// <summary>
    /// A kind of history record.
    /// </summary>
    public class HistoryType2
    {
        public string Name { get; set; }
    }
}
