// Stand-in for Microsoft.AppCenter.Analytics (package Microsoft.AppCenter.Analytics): records tracked events.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        private static readonly List<KeyValuePair<string, IDictionary<string, string>>> _trackedEvents =
            new List<KeyValuePair<string, IDictionary<string, string>>>();

        public static event Action<string, IDictionary<string, string>> EventTracked;

        /// <summary>Events in the order they were tracked: name and a copy of the properties.</summary>
        public static IReadOnlyList<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents
        {
            get
            {
                lock (_trackedEvents)
                    return _trackedEvents.ToArray();
            }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var copy = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
            lock (_trackedEvents)
                _trackedEvents.Add(new KeyValuePair<string, IDictionary<string, string>>(name, copy));
            EventTracked?.Invoke(name, copy);
        }
    }
}
