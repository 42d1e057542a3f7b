/*
 * Caches the current user's preferences from the Web API in a dictionary keyed by upper-cased,
 * trimmed name, and writes changes back with PUT for cached keys and POST for new ones, reporting
 * each pair as EDITED, ADDED or FAILED. Loading also copies history-recording settings from
 * HistoryRecordingOptions into two fields and raises OnPreferencesChanged with empty key and
 * value. The Get...Options methods build fresh maps from enum member names to resource display
 * text. LoadPreferences should run before SetPreferences, because SetPreferences matches only keys
 * already cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ActOutlookAddIn.Properties;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Repository;

namespace ActOutlookAddIn.Services
{
    public class PreferenceService : IPreferenceService
    {
        private readonly ILogSupport _logSupport;
        private readonly IApiClient _apiClient;

        /// <summary>
        /// Backing fields for IsHistoryPrivate and HistoryRecordOption, filled by
        /// SetRecordingOptions and by those setters.
        /// </summary>
        private bool _isPrivate;
        private int _sendOptions;

        /// <summary>
        /// Replaced as a whole on a successful load; left unchanged when loading throws.
        /// </summary>
        public Dictionary<string, Preference> Preferences { get; private set; } = new Dictionary<string, Preference>();

        /// <summary>
        /// Raised only through PreferenceChanged.
        /// </summary>
        public event EventHandler<PreferenceChangedEventArgs> OnPreferencesChanged;

        public PreferenceService(IApiClient client, ILogSupport logSupport)
        {
            _logSupport = logSupport;
            _apiClient = client;
        }
        
        /// <summary>
        /// Loads all of the preferences for the current user from the database
        /// </summary>
        /// <returns>True if successful.</returns>
        public async Task<bool> LoadPreferences()
        {
            bool success = false;  // Assume failure
            _logSupport.BeginMethod(nameof(LoadPreferences));
            try
            {
                // ConfigureAwait(false) means the rest of the method, including
                // SetRecordingOptions and the event it raises, may run on a thread-pool thread, so
                // handlers that touch UI must marshal themselves.
                var response = await _apiClient.PreferencesGetAsync(null).ConfigureAwait(false);
                // ToDictionary throws when two names collide after upper-casing and trimming, for
                // example "Foo" and "FOO ", and a null Name throws too; both are caught below, so
                // the method returns false and Preferences keeps its old contents.
                this.Preferences = response.Result.ToDictionary(p => p.Name.ToUpper().Trim(), p => p); // Save off the results. This uppercases and trims
                success = true;     // Result of Web API call was successful if there was no exception, and we are here.

                // Set Recording Options and Notify Subscribers
                this.SetRecordingOptions();
                // Logged only on the success path, after the event handlers have run.
                _logSupport.LogDebug("<<LoadPreferences");
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, nameof(LoadPreferences));
            }
            return success;
        }

        /// <summary>
        /// Returns the recording options.
        /// </summary>
        /// <returns>NameValuePair collection of Options.</returns>
        public Dictionary<string, string> GetActivityRecordingOptions()
        {
            // Keys are enum member names from ToString, for example "AutoCreate"; values are
            // localized resource text. A new dictionary is built on each call, so callers may
            // change it freely.
            return new Dictionary<string, string>
                       {
                           { HistoryRecordingOptions.AppointmentEditCreateOption.None.ToString(), Resources.Preferences_None },
                           { HistoryRecordingOptions.AppointmentEditCreateOption.AutoCreate.ToString(), Resources.AppointmentEditCreateOption_AutoCreate },
                           { HistoryRecordingOptions.AppointmentEditCreateOption.EditAndCreate.ToString(), Resources.AppointmentEditCreateOptions_EditAndCreate }
                       };
        }

        /// <summary>
        /// Holds the int cast of AASentHistoryType; the setter changes only this service's field
        /// and raises no event.
        /// </summary>
        public int HistoryRecordOption
        {
            get => _sendOptions;
            set => _sendOptions = value;
        }

        /// <summary>
        /// The setter changes only this service's field; nothing is written back to
        /// HistoryRecordingOptions.
        /// </summary>
        public bool IsHistoryPrivate
        {
            get => _isPrivate;
            set => _isPrivate = value;
        }

        public Dictionary<string, string> GetHistoryRecordingOptions()
        {
            return new Dictionary<string, string>
                       {
                           { HistoryRecordingOptions.HistoryEmailRecordingOption.None.ToString(), Resources.Preferences_None },
                           { HistoryRecordingOptions.HistoryEmailRecordingOption.DateTimeSubject.ToString(), Resources.Preferences_DateTimeSubject },
                           { HistoryRecordingOptions.HistoryEmailRecordingOption.DateTimeSubjectMessage.ToString(), Resources.Preferences_DateTimeSubjectMessage },
                           { HistoryRecordingOptions.HistoryEmailRecordingOption.EmailAsAttachment.ToString(), Resources.Preferences_EmailAsAttachment }
                       };
        }

        public Dictionary<string, string> GetHistoryContactsOptions()
        {
            return new Dictionary<string, string>
                       {
                           { HistoryRecordingOptions.HistoryContactsOption.From.ToString(), Resources.Preferences_From },
                           { HistoryRecordingOptions.HistoryContactsOption.To.ToString(), Resources.Preferences_To },
                           { HistoryRecordingOptions.HistoryContactsOption.CC.ToString(), Resources.Preferences_CC },
                           { HistoryRecordingOptions.HistoryContactsOption.All.ToString(), Resources.Preferences_All }
                       };
        }

        private void PreferenceChanged(string key, string value)
        {
            // With no subscribers the null-conditional call does nothing.
            OnPreferencesChanged?.Invoke(this, new PreferenceChangedEventArgs { PreferenceKey = key, Value = value });
        }

        public void SetRecordingOptions()
        {
            // Both values come from HistoryRecordingOptions, not from the Preferences dictionary
            // just loaded.
            _isPrivate = HistoryRecordingOptions.AASentHistoryIsPrivate;
            _sendOptions = (int)HistoryRecordingOptions.AASentHistoryType;
            // Raised once with empty key and value rather than once per preference.
            this.PreferenceChanged("", "");
        }

        /// <summary>
        /// Updates the database with the specified preferences.
        /// </summary>
        /// <param name="setPreferences">The name of the preference and the new value</param>
        /// <returns>A dictionary object that summarizes what happened.  Key is Category: ADDED, EDITED, FAILED  Value is a list of NAME / VALUE pairs that succeeded / fail depending on the key.</returns>
        public async Task<Dictionary<string, List<KeyValuePair<string, string>>>> SetPreferences(List<KeyValuePair<string, string>> setPreferences)
        {
            _logSupport.BeginMethod(nameof(SetPreferences));
            
            // The Change Summary calls out what preferences changed and what didn't work.
            var changeSummary = new Dictionary<string, List<KeyValuePair<string, string>>>();
            try
            {
                // Logs the requested keys joined by commas, for example "(A, B" for keys A and B.
                _logSupport.LogDebug(string.Format("({0}", string.Join(", ", setPreferences.Select(np => np.Key))));

                // Handle each (Name, Value) pair
                foreach (var chgPreference in setPreferences)
                {
                    // Is the preference saved in the database for the current user?
                    Preference locPreference;
                    ApiResponse<Preference> response;
                    // The caller's key is used as given, so only an upper-cased, trimmed key
                    // matches a loaded entry; "Foo" misses a loaded "FOO" and goes to the POST
                    // branch.
                    if (Preferences.TryGetValue(chgPreference.Key, out locPreference))
                    {
                        locPreference.Value = chgPreference.Value;
                        _logSupport.LogDebug(string.Format("PreferencesPutAsync({0} [{1}])", locPreference.Name, locPreference.Value));
                        response = await _apiClient.PreferencesPutAsync(locPreference.Id, locPreference).ConfigureAwait(false);

                        // Only exactly 200 OK counts as success; any other status returned, such
                        // as 201 or 204, is recorded as FAILED.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            _logSupport.LogDebug(string.Format("preferencesResponse.StatusCode {0} - Id {1}", response.StatusCode, response.Result.Id));
                            this.AddToChangeSummary(ref changeSummary, "EDITED", chgPreference);
                            Preferences[chgPreference.Key] = locPreference;
                        }
                        else
                        {
                            _logSupport.LogDebug(string.Format("preferencesResponse.StatusCode {0}", response.StatusCode));
                            this.AddToChangeSummary(ref changeSummary, "FAILED", chgPreference);
                        }
                    }
                    else
                    {
                        _logSupport.LogDebug(string.Format("Preference {0} NOT found - adding", chgPreference.Key));

                        // The new preference has no server Id until the POST response supplies
                        // one.
                        locPreference = new Preference
                                            {
                                                Name = chgPreference.Key,
                                                Value = chgPreference.Value
                                            };
                        _logSupport.LogDebug(string.Format("PreferencesPostAsync({0}/{1})", locPreference.Name, locPreference.Value));
                        response = await _apiClient.PreferencesPostAsync(locPreference).ConfigureAwait(false);

                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            _logSupport.LogDebug(string.Format("preferencesResponse.StatusCode {0} - Id {1}", response.StatusCode, response.Result.Id));
                            this.AddToChangeSummary(ref changeSummary, "ADDED", chgPreference);
                            locPreference.Id = response.Result.Id; // the server's id, so a later edit can PUT it
                            // Cached under the name as passed, so a repeated key later in the same
                            // request finds it and takes the PUT branch.
                            Preferences.Add(locPreference.Name, locPreference);
                        }
                        else
                        {
                            _logSupport.LogDebug(string.Format("preferencesResponse.StatusCode {0}", response.StatusCode));
                            this.AddToChangeSummary(ref changeSummary, "FAILED", chgPreference);
                        }
                    }
                }
            } catch (Exception ex)
            {
                // Contains compares key and value, so a pair already summarized is not added
                // again; if three pairs are sent and the second throws, the first stays EDITED
                // while the second and third become FAILED.
                _logSupport.LogError(ex, nameof(SetPreferences));
                // The preferences not yet handled when the request failed count as FAILED.
                foreach (var notHandled in setPreferences.Where(p => !changeSummary.Values.Any(l => l.Contains(p))).ToList())
                    this.AddToChangeSummary(ref changeSummary, "FAILED", notHandled);
            }
            _logSupport.EndMethod(nameof(SetPreferences));
            // Only categories that received an entry appear, so an empty request returns an empty
            // dictionary.
            return changeSummary;
        }

        /// <summary>
        /// Appends changedPreference under category, creating the list on first use. Within each
        /// list, pairs keep the order they were handled in.
        /// </summary>
        private void AddToChangeSummary(ref Dictionary<string, List<KeyValuePair<string, string>>> changeSummary, string category, KeyValuePair<string, string> changedPreference)
        {
            _logSupport.BeginMethod(nameof(AddToChangeSummary));
            // Logs every value it is given, including each new preference value.
            _logSupport.LogDebug($"category {category} preference {changedPreference.Key}/{changedPreference.Value}");
            if (changeSummary.TryGetValue(category, out var preferences)) // does this category exist?
            {
                _logSupport.LogDebug($"category {category} exists adding preference {changedPreference.Key}/{changedPreference.Value} to list");
                preferences.Add(changedPreference);
            }
            else
            {
                _logSupport.LogDebug($"adding category {category} and creating list with preference {changedPreference.Key}/{changedPreference.Value}");
                changeSummary.Add(category, new List<KeyValuePair<string, string>> { changedPreference });
            }
        }
    }
}
