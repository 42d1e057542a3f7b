using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// What the database says about its own fields.
    /// </summary>
    public interface IMetadataClient
    {
        /// <summary>
        /// The contact fields that hold an email address.
        /// </summary>
        Task<ApiResponse<ICollection<ContactEmailField>>> GetContactEmailFields(CancellationToken cancellationToken);
    }
}
