using System;
using System.Linq;
using System.Net.Http;

namespace JalteTo.Mobile.Core.Helpers
{
    public static class UriHelper
    {
        /// <summary>
        /// Combines all parts of a uri into a valid End Point
        /// </summary>
        /// <returns>The end point.</returns>
        /// <param name="uriParts">Uri parts.</param>
        public static string CombineUri(params string[] uriParts)
        {
            string uri = string.Empty;
            if (uriParts != null && uriParts.Count() > 0)
            {
                char[] trims = new char[] { '\\', '/' };
                uri = (uriParts[0] ?? string.Empty).TrimEnd(trims);
                for (int i = 1; i < uriParts.Count(); i++)
                {
                    uri = string.Format("{0}/{1}", uri.TrimEnd(trims), (uriParts[i] ?? string.Empty).TrimStart(trims));
                }
            }
            return uri;
        }
    }
}
