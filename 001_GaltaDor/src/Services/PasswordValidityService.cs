/*
 * Checks a password against minimum counts for length, uppercase, lowercase, digits and special
 * characters. It returns pass or fail and fills a list with one translated message per broken
 * rule. The constructor sets the default limits, and callers may change the public properties
 * before calling Validate. A separate private static check tests ASCII letter and digit classes
 * and, in one case, a fixed set of symbols.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaltaDor.Services
{
    public class PasswordValidityService
    {
        public int MinimumLength { get; set; }
        public int MinimumUpper { get; set; }
        public int MinimumLower { get; set; }
        public int MinimumSpecialCharacter { get; set; }
        public int MinimumDigits { get; set; }

        public PasswordValidityService()
        {
            try
            {
                MinimumLength = 5;
                MinimumUpper = 1;
                MinimumLower = 1;
                MinimumSpecialCharacter = 0;
                MinimumDigits = 1;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The ref list is replaced by a new list on every call, so earlier messages are discarded
        /// rather than appended to. Each failed rule adds its translated text with "{0}" replaced
        /// by the limit. For example, "abc1" is too short (4 &lt; 5) and has no uppercase letter,
        /// so it gets two messages and returns false. A null password throws at the first check,
        /// and the exception is logged and rethrown.
        /// </summary>
        public bool Validate(string password, ref List<string> errors)
        {
            try
            {
                errors = new List<string>();

                if (password.Contains(' '))
                {
                    errors.Add(Translator.Translate("PASS_Spaces"));
                }

                var digitsCount = password.Where(x => Char.IsDigit(x)).Count();
                var upperCount = password.Where(x => Char.IsUpper(x) && Char.IsLetter(x)).Count();
                var lowerCount = password.Where(x => Char.IsLower(x) && Char.IsLetter(x)).Count();
                // Anything that is not a letter or digit counts as special, including spaces.
                // Char.IsUpper and Char.IsLower also count non-ASCII letters. With the default
                // minimum of 0, the special-character rule cannot fail.
                var specialCount = password.Where(x => !Char.IsLetterOrDigit(x)).Count();

                if (password.Length < MinimumLength)
                {
                    errors.Add(Translator.Translate("PASS_MinimumLength").Replace("{0}", MinimumLength.ToString()));
                }
                if (digitsCount < MinimumDigits)
                {
                    errors.Add(Translator.Translate("PASS_MinimumDigit").Replace("{0}", MinimumDigits.ToString()));
                }
                if (upperCount < MinimumUpper)
                {
                    errors.Add(Translator.Translate("PASS_MinimumUpper").Replace("{0}", MinimumUpper.ToString()));
                }
                if (lowerCount < MinimumLower)
                {
                    errors.Add(Translator.Translate("PASS_MinimumLower").Replace("{0}", MinimumLower.ToString()));
                }
                if (specialCount < MinimumSpecialCharacter)
                {
                    errors.Add(Translator.Translate("PASS_MinimumSpecial").Replace("{0}", MinimumSpecialCharacter.ToString()));
                }

                if (errors.Count == 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Counts, up to three, which of lowercase a-z, uppercase A-Z and 0-9 appear. It returns
        /// false if neither letter case appears, or if only one class appears. Exactly two classes
        /// pass only when one of the listed symbols is present, and all three classes pass
        /// outright. For example, "abC1" passes, "abc1" fails, "abc@1" passes and "1234" fails.
        /// </summary>
        private static bool ValidatePassword(string passWord)
        {
            int validConditions = 0;
            foreach (char c in passWord)
            {
                if (c >= 'a' && c <= 'z')
                {
                    validConditions++;
                    break;
                }
            }
            foreach (char c in passWord)
            {
                if (c >= 'A' && c <= 'Z')
                {
                    validConditions++;
                    break;
                }
            }
            if (validConditions == 0) return false;
            foreach (char c in passWord)
            {
                if (c >= '0' && c <= '9')
                {
                    validConditions++;
                    break;
                }
            }
            if (validConditions == 1) return false;
            if (validConditions == 2)
            {
                char[] special = { '@', '#', '$', '%', '^', '&', '+', '=' };
                if (passWord.IndexOfAny(special) == -1) return false;
            }
            return true;
        }
    }
}
