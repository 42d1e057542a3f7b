/*
 * Fetches the contacts of one company with GET /api/companies/{id}/contacts through the inherited
 * SendAsync. It sends no body and passes the caller's token, so the call can be cancelled; the id
 * is escaped into one path segment, and a null id throws.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// The members of companies, under /api/companies.
    /// </summary>
    public class CompaniesClient : WebApiClientBase, ICompaniesClient
    {
        public CompaniesClient(ActWebApiConfiguration configuration, ILogSupport logSupport)
            : base(configuration, logSupport)
        {
        }

        public Task<ApiResponse<ICollection<Contact>>> ContactsGetAsync(string companyId, CancellationToken cancellationToken)
        {
            return SendAsync<ICollection<Contact>>(HttpMethod.Get, "/api/companies/" + Uri.EscapeDataString(companyId) + "/contacts", null, cancellationToken);
        }
    }
}
