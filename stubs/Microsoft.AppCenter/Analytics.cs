// Stand-in for Microsoft.AppCenter.Analytics (package Microsoft.AppCenter.Analytics): the app tracks events; nothing here reads them.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }
    }
}
