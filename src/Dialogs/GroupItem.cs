namespace ActOutlookAddIn.Dialogs
{
    /// <summary>
    /// Helper class for group controls.
    /// </summary>
    public class GroupItem
    {
        public string Name { get; set; }
        public string Id { get; set; }
        /// <summary>
        /// List and combo controls show the group's Name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
