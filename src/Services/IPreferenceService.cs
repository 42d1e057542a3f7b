/*
 * Declares the preference store: async loading, a keyed Preferences dictionary, batch setting from
 * key/value pairs, history and activity recording option maps, and a change event.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace ActOutlookAddIn.Services
{
    public interface IPreferenceService
    {
        Task<bool> LoadPreferences();

        Dictionary<string, Preference> Preferences { get;  }

        Task<Dictionary<string, List<KeyValuePair<string, string>>>> SetPreferences(List<KeyValuePair<string, string>> setPreferences);

        Dictionary<string, string> GetHistoryContactsOptions();

        Dictionary<string, string> GetHistoryRecordingOptions();

        /// <summary>
        /// HistoryRecordOption and IsHistoryPrivate can be set through this interface, while
        /// Preferences has only a getter.
        /// </summary>
        int HistoryRecordOption { get; set; }

        bool IsHistoryPrivate { get; set; }

        void SetRecordingOptions();

        event System.EventHandler<PreferenceChangedEventArgs> OnPreferencesChanged;

        Dictionary<string, string> GetActivityRecordingOptions();

    }
}
