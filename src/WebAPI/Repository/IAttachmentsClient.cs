using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// Files attached to histories.
    /// </summary>
    public interface IAttachmentsClient
    {
        /// <summary>
        /// Uploads the file to the history (201; 404 for an unknown history).
        /// </summary>
        Task<ApiResponse<Attachment>> HistoryPostAsync(string historyId, FileParameter file);
    }
}
