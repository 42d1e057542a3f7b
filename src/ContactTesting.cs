/*
 * Test routines that, when certain CSV files are present, create, delete or edit contacts and post
 * preferences through the API client, one HTTP call per line. RunMethods looks for four files in
 * the parent of the working directory and runs the matching method for each one it finds. Each
 * method streams lines with File.ReadLines, maps each line to a request, blocks on the async
 * client call with .Result, and forces the lazy pipeline with ToList, so lines are read, sent and
 * logged one at a time. An exception stops the rest of that file and is logged.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Exceptions;
using Act.Outlook.WebAPI.Repository;

namespace ActOutlookAddIn
{
    public class ContactTesting
    {
        private readonly ILogSupport _logger;

        public ContactTesting(ILogSupport logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Each line supplies FirstName, LastName and EmailAddress in that order. Only 201 Created
        /// counts as loaded; any other status logs a failure and puts null in the list.
        /// </summary>
        public void LoadTestContacts(IApiClient client, string fileName)
        {
            try
            {
                _logger.BeginMethod();
                var contactList = File.ReadLines(fileName).Select(l =>
                 {
                     _logger.LogDebug($"LoadTestContacts (l = {l})");
                     // split csv
                     // Empty fields are dropped, so a blank column shifts later values into
                     // earlier positions. A line with fewer than three fields throws, and that
                     // stops the whole file.
                     var items = l.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                     var contact = new Contact
                     {
                         FirstName = items[0],
                         LastName = items[1],
                         EmailAddress = items[2]
                     };

                     return contact;

                 }).Select(c =>
                 {
                     _logger.LogDebug($"ContactsPostAsync (c = {c})");
                     // .Result blocks until the request finishes; a faulted task throws an
                     // AggregateException that the outer catch logs, ending this file.
                     var response = client.ContactsPostAsync(c).Result;

                     if (response.StatusCode == HttpStatusCode.Created)
                     {
                         _logger.LogDebug($"Loaded contact: {c}");
                         return response.Result;
                     }
                     else
                     {
                         _logger.LogDebug($"Could not load contact: {c}");
                         return null;
                     }
                 }).ToList();

                _logger.EndMethod();
            }
            catch (Exception e)
            {
                _logger.LogError(e);
            }
        }

        public void LoadTestPreferences(IApiClient client, string fileName)
        {
            try
            {
                _logger.BeginMethod();
                // Take(500) caps this file at 500 lines, while the contact files have no cap. Each
                // line is name,value, and a line with fewer than two non-empty fields throws and
                // stops the file.
                var preferenceList = File.ReadLines(fileName).Take(500).Select(l =>
                {
                    _logger.LogDebug($"LoadTestPreferences (l = {l})");
                    // split csv
                    var items = l.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    var preference = new Preference
                    {
                        Name = items[0],
                        Value = items[1]
                    };

                    return preference;

                }).Select(p =>
                {
                    _logger.LogDebug($"LoadTestPreferences (p = {p})");
                    var response = client.PreferencesPostAsync(p).Result;

                    // Preferences count as loaded on 200 OK, not 201 Created as contacts do.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        _logger.LogDebug($"Loaded preference: {p}");
                        return response.Result;
                    }
                    else
                    {
                        _logger.LogDebug($"Could not load preference: {p}");
                        return null;
                    }
                }).ToList();

                _logger.EndMethod();
            }
            catch (Exception e)
            {
                _logger.LogError(e);
            }
        }


        /// <summary>
        /// Only the first field is used, as the contact ID, and success means 204 NoContent.
        /// EndMethod sits after the catch here, so it is written even when a line throws.
        /// </summary>
        public void DeleteTestContacts(IApiClient client, string fileName)
        {
            try
            {
                _logger.BeginMethod();
                var contactList = File.ReadLines(fileName).Select(l =>
                {
                    _logger.LogDebug($"DeleteTestContacts (l = {l})");
                    // split csv
                    var items = l.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    string contactId = items[0];
                    return contactId;

                }).Select(cId =>
                {
                    _logger.LogDebug($"ContactsDeleteAsync (id = {cId}");
                    var response = client.ContactsDeleteAsync(cId).Result;

                    if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        _logger.LogDebug($"Deleted contact: {cId}");
                        return response.Result;
                    }
                    else
                    {
                        _logger.LogDebug($"Could not delete contact: {cId}");
                        return null;
                    }
                }).ToList();
            }
            catch (Exception e)
            {
                _logger.LogError(e);
            }
            _logger.EndMethod();
        }

        /// <summary>
        /// Needs five non-empty fields: Id, FirstName, LastName, Company, EmailAddress. Since empty
        /// fields are dropped, a line like 7,a,b,,c yields four items, so items[4] throws and the
        /// remaining lines are skipped.
        /// </summary>
        public void EditTestContacts(IApiClient client, string fileName)
        {
            try
            {
                _logger.BeginMethod();
                var contactList = File.ReadLines(fileName).Select(l =>
                {
                    _logger.LogDebug($"EditTestContacts (l = {l})");
                    // split csv
                    var items = l.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                    var contact = new Contact
                    {
                        Id = items[0],
                        FirstName = items[1],
                        LastName = items[2],
                        Company = items[3],
                        EmailAddress = items[4],
                    };

                    return contact;

                }).Select(c =>
                {
                    _logger.LogDebug($"ContactsPatchAsync (c = {c})");
                    // The patch is addressed by the Id from the first field, and 200 OK counts as
                    // edited.
                    var response = client.ContactsPatchAsync(c.Id, c).Result;

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        _logger.LogDebug($"Edited contact: {c}");
                        return response.Result;
                    }
                    else
                    {
                        _logger.LogDebug($"Could not edit contact: {c}");
                        return null;
                    }
                }).ToList();
            }
            catch (Exception e)
            {
                _logger.LogError(e);
            }
            _logger.EndMethod();
        }

        /// <summary>
        /// Fixed order: create, delete, edit, then preferences. Each method catches its own
        /// exceptions, so a bad file does not stop the later ones.
        /// </summary>
        public void RunMethods(IApiClient apiClient)
        {
            RunIfExists(@"..\FakeNames.csv", apiClient, LoadTestContacts);
            RunIfExists(@"..\DeleteTestContacts.csv", apiClient, DeleteTestContacts);
            RunIfExists(@"..\EditTestContacts.csv", apiClient, EditTestContacts);
            RunIfExists(@"..\Preferences.csv", apiClient, LoadTestPreferences);
        }

        private void RunIfExists(string path, IApiClient client, Action<IApiClient, string> method)
        {
            // A missing file skips its method silently; the paths are relative, so the working
            // directory decides which files are found.
            if (File.Exists(path))
            {
                method(client, path);
            }
        }
    }
}
