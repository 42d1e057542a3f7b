/*
 * Deletes a folder whose name begins with "Act! Address Book" from under Outlook's default
 * Contacts folder, if one is found.
 */
using System.Linq;

using Microsoft.Office.Interop.Outlook;

using Act.Outlook.WebAPI;

namespace ActOutlookAddIn
{
    public class OldAddressBookCleanupModule
    {
        private const string ActAddressBook = @"Act! Address Book";
        private ILogSupport _log;

        public OldAddressBookCleanupModule(ILogSupport logSupport)
        {
            _log = logSupport;
        }

        public void DoCleanup()
        {
            Folder addressBookFolder = AddressBookFolder;
            if (addressBookFolder == null)
            {
                return;
            }
            // Only the first matching folder is removed per call, and Delete sits outside any try,
            // so its exceptions reach the caller.
            addressBookFolder.Delete();
        }

        public Folder AddressBookFolder
        {
            get
            {
                try
                {
                    Folder outlookContacts = Globals.ThisAddIn.outlookApplicationWrapper.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts) as Folder;
                    Folders subFolders = outlookContacts?.Folders;
                    // A prefix match, so names with text after "Act! Address Book" also match; a
                    // missing Contacts folder or folder list gives null through ?..
                    return subFolders?.Cast<Folder>().FirstOrDefault(f => f.Name.StartsWith(ActAddressBook));
                }
                catch (System.Exception ex)
                {
                    // The failure is logged and reported as null, which DoCleanup treats as
                    // nothing to delete.
                    _log.LogError(ex, nameof(AddressBookFolder));
                }
                return null;
            }
        }
    }
}
