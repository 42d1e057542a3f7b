/*
 * Loads companies from the API client into Companies. The list is replaced only when the call
 * succeeds; on failure the previous list stays and the error is logged, and the method reports
 * either outcome with its boolean result.
 */
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ActOutlookAddIn.Services
{
    /// <summary>
    /// Manages companies
    /// </summary>
    public class CompanyService : ICompanyService
    {
        private ILogSupport _logSupport;

        private IApiClient _client = null;

        /// <summary>
        /// Collection of Companies
        /// </summary>
        public List<Company> Companies { get; set; } = new List<Company>();

        #region CONSTRUCTOR

        public CompanyService(IApiClient client, ILogSupport logSupport)
        {
            _logSupport = logSupport;

            _client = client;
        }

        #endregion CONSTRUCTOR

        /// <summary>
        /// Loads the companies
        /// </summary>
        public async Task<bool> LoadCompanies()
        {
            bool success = false;

            _logSupport.BeginMethod("LoadCompanies");
            try
            {
                // Without ConfigureAwait, the rest of the method resumes on the caller's captured
                // context.
                ApiResponse<ICollection<Company>> response = await _client.CompaniesGetAsync();

                // If Result is null, ToList throws, the catch logs it and false is returned.
                Companies = response.Result.ToList();
                success = true;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, nameof(LoadCompanies));
            }
            _logSupport.EndMethod(nameof(LoadCompanies));

            return success;

        }
    }
}
