/*
 * Exposes a settable list of companies and an asynchronous LoadCompanies call returning success.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace ActOutlookAddIn.Services
{
    public interface ICompanyService
    {
        List<Company> Companies { get; set; }

        Task<bool> LoadCompanies();
    }
}
