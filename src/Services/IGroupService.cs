/*
 * Declares a group source with a settable Groups list and a cancellable LoadGroups that returns a
 * bool.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace ActOutlookAddIn.Services
{
    public interface IGroupService
    {
        List<Group> Groups { get; set; }
        Task<bool> LoadGroups(CancellationToken token);
    }
}
