/*
 * Operator tokens for API filter expressions, each wrapped in colons so it stands apart from field
 * names and values.
 */
#region using

#endregion

namespace JalteTo.Mobile.Core.Helpers
{
    public static class ApiLogicalOperator
    {
        #region Constants

        public const string And                     = ":and:";
        public const string Or                      = ":or:";
        public const string Equal                   = ":equals:";
        public const string NotEqual                = ":not_equal:";
        public const string GreaterThan             = ":greater_than:";
        public const string LessThan                = ":less_than:";
        public const string StrictlyGreaterThan     = ":strictly_greater_than:";
        public const string StrictlyLessThan        = ":strictly_less_than:";
        public const string Like                    = ":like:";
        public const string IsNull                  = ":isnull:";

        /// <summary>
        /// %25 is the URL encoding of a percent sign; it is written pre-encoded so it can be
        /// inserted straight into an already encoded URL without being encoded twice.
        /// </summary>
        public const string WildcardText            = "%25";

        #endregion
    }
}
