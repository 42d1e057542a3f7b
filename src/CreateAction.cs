using System.Collections.Generic;
using System.Runtime.Caching;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Net.Cache;
using System.Net.Http;
using System.Windows.Forms;

using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Tools.Outlook;

using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Security.Cryptography;

using ActOutlookAddIn.Services;
using ActOutlookAddIn.Dialogs;
using System.Windows.Threading;

namespace ActOutlookAddIn
{
    /// <summary>
    /// Outcome of trying to create a contact: created, not created, or no match found.
    /// </summary>
    public enum CreateStatus { Create, NotCreated, NoMatches }

    /// <summary>
    /// What Quick Attach did for one mail: its outcome, the contacts it concerned and the line
    /// that names the mail in the summary.
    /// </summary>
    public class CreateAction
    {
        public CreateStatus Status { get; set; }
        public List<Contact> Contacts { get; set; }
        public string SubjectLine { get; set; }
    }
}
