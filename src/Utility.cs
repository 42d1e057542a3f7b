namespace ActOutlookAddIn
{
    /// <summary>
    /// Holds no state or members; constructing it has no effect.
    /// </summary>
    public class Utility
    {
        public Utility() { }
    }

}
