using System.IO;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// A file to upload as a part of a multipart/form-data request. The stream is closed when the
    /// request has been sent.
    /// </summary>
    public class FileParameter
    {
        public FileParameter(Stream data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        internal Stream Data { get; }

        /// <summary>
        /// The file's name or path; only its name is sent.
        /// </summary>
        internal string FileName { get; }

        internal string ContentType { get; }
    }
}
