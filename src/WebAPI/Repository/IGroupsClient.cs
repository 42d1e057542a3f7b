using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// The members of groups.
    /// </summary>
    public interface IGroupsClient
    {
        /// <summary>
        /// The contacts of the group (200; 404 for an unknown group).
        /// </summary>
        Task<ApiResponse<ICollection<Contact>>> ContactsGetAsync(string groupId, CancellationToken cancellationToken = default(CancellationToken));
    }
}
