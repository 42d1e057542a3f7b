/*
 * Reads the contact email fields from GET /api/metadata/contacts/emailfields through the inherited
 * SendAsync. It sends no body and passes the caller's token, so the request can be cancelled.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// The database's metadata, under /api/metadata.
    /// </summary>
    public class MetadataClient : WebApiClientBase, IMetadataClient
    {
        public MetadataClient(ActWebApiConfiguration configuration, ILogSupport logSupport)
            : base(configuration, logSupport)
        {
        }

        public Task<ApiResponse<ICollection<ContactEmailField>>> GetContactEmailFields(CancellationToken cancellationToken)
        {
            return SendAsync<ICollection<ContactEmailField>>(HttpMethod.Get, "/api/metadata/contacts/emailfields", null, cancellationToken);
        }
    }
}
