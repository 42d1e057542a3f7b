using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// Files attached to histories, under /api/histories/{id}/attachments.
    /// </summary>
    public class AttachmentsClient : WebApiClientBase, IAttachmentsClient
    {
        public AttachmentsClient(ActWebApiConfiguration configuration, ILogSupport logSupport)
            : base(configuration, logSupport)
        {
        }

        /// <summary>
        /// Sends the file as the one part, named "file", of a multipart/form-data body. The file's
        /// stream is closed once the request has been sent.
        /// </summary>
        public Task<ApiResponse<Attachment>> HistoryPostAsync(string historyId, FileParameter file)
        {
            var filePart = new StreamContent(file.Data);
            filePart.Headers.ContentType = MediaTypeHeaderValue.Parse(file.ContentType);
            filePart.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "\"file\"",
                FileName = "\"" + Path.GetFileName(file.FileName) + "\""
            };

            var content = new MultipartFormDataContent();
            content.Add(filePart);

            return SendAsync<Attachment>(HttpMethod.Post, "/api/histories/" + Uri.EscapeDataString(historyId) + "/attachments", content);
        }
    }
}
