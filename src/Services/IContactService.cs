/*
 * Declares the contact operations callers use: loading a company's or group's contacts, each in a
 * cancellable async form and a plain synchronous form, adding a contact, and finding contacts by
 * email address.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace ActOutlookAddIn.Services
{
    public interface IContactService
    {
        Task<ICollection<Contact>> LoadCompanyContacts(string companyId, CancellationToken cancellationToken);
        IEnumerable<Contact> LoadSelectedCompanyContacts(string companyId);
        Task<ICollection<Contact>> LoadGroupContacts(string groupId, CancellationToken cancellationToken);
        IEnumerable<Contact> LoadSelectedGroupContacts(string groupId);
        Task<string> AddContact(Contact contact);
        Task<List<Contact>> GetContactFromEmail(string emailAddress, List<string> additionalSearchFields);
        /// <summary>
        /// Takes a list of addresses where GetContactFromEmail takes one, with the same list of
        /// additional search fields.
        /// </summary>
        Task<List<Contact>> GetContactsFromEmail(List<string> contactEmails, List<string> additionalSearchFields);
        Task<List<string>> EmailFields();

    }
}
