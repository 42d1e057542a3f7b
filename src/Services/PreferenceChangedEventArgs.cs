/*
 * Carries a preference key and value to OnPreferencesChanged handlers; both may be empty strings.
 */
using System;

namespace ActOutlookAddIn.Services
{
    public class PreferenceChangedEventArgs : EventArgs
    {
        public string PreferenceKey { get; set; }
        public string Value { get; set; }
    }
}
