// Stand-in for the host framework's user preferences: values held by the session, a change raises
// the preference's PreferenceValueChanged event; the queries read the current values.
using System;
using System.Collections.Generic;
using System.Globalization;
using Melmedex.Core.Commands;

namespace Melmedex.Core.Preference
{
    public class PreferenceValueChangedEventArgs : EventArgs
    {
        public PreferenceValueChangedEventArgs(string name, object value, IProtectedContext commandContext)
        {
            Name = name;
            Value = value;
            CommandContext = commandContext;
        }

        public string Name { get; }

        public object Value { get; }

        public IProtectedContext CommandContext { get; }
    }

    public class PreferenceEventSource
    {
        public event EventHandler<PreferenceValueChangedEventArgs> PreferenceValueChanged;

        internal void Raise(object sender, PreferenceValueChangedEventArgs args)
        {
            PreferenceValueChanged?.Invoke(sender, args);
        }
    }

    public class PreferenceManager
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>
        {
            ["NumberOfSignificantDigits"] = 6,
            // The theme is read as an array whose first entry is the theme name.
            ["AIM.Theme"] = new[] { "Light" },
            ["PreferredLanguage"] = "en"
        };

        private readonly Dictionary<string, PreferenceEventSource> _sources = new Dictionary<string, PreferenceEventSource>();

        public PreferenceEventSource GetPreferenceEventSource(string preferenceName)
        {
            if (!_sources.TryGetValue(preferenceName, out var source))
            {
                source = new PreferenceEventSource();
                _sources[preferenceName] = source;
            }
            return source;
        }

        public object GetValue(string name)
        {
            return _values.TryGetValue(name, out var value) ? value : null;
        }

        // A value given as text takes the type the preference already has ("Dark" for the theme
        // becomes { "Dark" }, "4" for the digits becomes 4).
        public void SetValue(string name, object value)
        {
            if (value is string text && _values.TryGetValue(name, out var old) && old != null && !(old is string))
            {
                value = old is string[] ? text.Split(',') : Convert.ChangeType(text, old.GetType(), CultureInfo.InvariantCulture);
            }
            _values[name] = value;
            var args = new PreferenceValueChangedEventArgs(name, value, Session.Current?.RootContext);
            GetPreferenceEventSource(name).Raise(this, args);
        }
    }
}

namespace Melmedex.Core.Preference.Queries
{
    public static class GetPreferenceValueQuery
    {
        public static object InvokeAndWait(IQueryContext context, string preferenceName)
        {
            return context.Session.PreferenceManager.GetValue(preferenceName);
        }
    }

    public static class GetPreferredLanguageQuery
    {
        public static string InvokeAndWait(IQueryContext context)
        {
            return (string)context.Session.PreferenceManager.GetValue("PreferredLanguage");
        }
    }
}
