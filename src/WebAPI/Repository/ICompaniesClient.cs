using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// The members of companies.
    /// </summary>
    public interface ICompaniesClient
    {
        /// <summary>
        /// The contacts of the company (200; 404 for an unknown company).
        /// </summary>
        Task<ApiResponse<ICollection<Contact>>> ContactsGetAsync(string companyId, CancellationToken cancellationToken);
    }
}
