/*
 * Extension helpers used across the core: null-safe strings, HTTP date formatting, list edits
 * keyed on GUIDs, cyclic enum stepping, initials, email checks and search-text escaping. The list
 * helpers match items by the BaseModel GUID. A replacement keeps the old item's index, so list
 * order does not change.
 */
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Models.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace JalteTo.Mobile.Core.Extensions
{
    public static class ObjectExtensions
    {
        public static string EmptyIfNull(this string str)
        {
            if (str == null)
            {
                return string.Empty;
            }
            return str;
        }
        public static string ToHttpParameterDate(this DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// Returns true when an item with the same GUID was replaced in place, and false when the
        /// new item was appended. Only the first match is replaced, so any later duplicates stay.
        /// </summary>
        public static bool AddOrReplace<T>(this IList<T> collection, T newObject) where T : BaseModel
        {
            try
            {
                var obj = collection.Where(x=>x.GUID == newObject.GUID).FirstOrDefault();
                if (obj == null)
                {
                    collection.Add(newObject);
                    return false;
                }
                var index = collection.IndexOf(obj);
                collection.RemoveAt(index);
                collection.Insert(index, newObject);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
        public static void Remove<T>(this IList<T> collection, Guid key) where T : BaseModel
        {
            var obj = collection.Where(x => x.GUID == key).FirstOrDefault();
            collection.Remove(obj);
        }
        /// <summary>
        /// Steps to the next value in Enum.GetValues order and wraps from the last value to the
        /// first. A value not defined in the enum gives an index of -1, so j becomes 0 and the
        /// first value is returned.
        /// </summary>
        public static T Next<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argument {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[])Enum.GetValues(src.GetType());
            int j = Array.IndexOf<T>(Arr, src) + 1;
            return (Arr.Length == j) ? Arr[0] : Arr[j];
        }
        public static T Previous<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argument {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[])Enum.GetValues(src.GetType());
            // An undefined value gives j = -2 here, which also wraps to the last value.
            int j = Array.IndexOf<T>(Arr, src) - 1;
            return (j < 0) ? Arr[Arr.Length - 1] : Arr[j];
        }
        /// <summary>
        /// Takes the upper-cased first letter of each word, splitting on commas and spaces, and
        /// stops at maxCharacters. For "smith, john" with a maximum of 1 the result is "S". Empty
        /// text gives "", and any exception, such as one from null text, gives "X".
        /// </summary>
        public static string GetInitials(this string text, int? maxCharacters = null)
        {
            try
            {
                var strSplit = text.Split(new string[] { ",", " " }, StringSplitOptions.RemoveEmptyEntries);
                var strInitials = "";
                var totalChar = strSplit.Count();
                if (maxCharacters.HasValue && maxCharacters.Value < totalChar)
                    totalChar = maxCharacters.Value;
                for (int i = 0; i < totalChar; i++)
                {
                    strInitials += strSplit[i].Substring(0, 1).ToUpper();
                }
                return strInitials;
            }
            catch
            {
                return "X";
            }

        }
        /// <summary>
        /// The string counts as valid when the MailAddress constructor accepts it; any exception
        /// that constructor throws counts as invalid.
        /// </summary>
        public static bool IsValidEmail(this string email)
        {
            bool valid = true;
            try
            {
                var address = new MailAddress(email);
            }
            catch
            {
                valid = false;
            }
            return valid;
        }
        /// <summary>
        /// Doubles single quotes so the text can sit inside quoted query text, so it's becomes
        /// it''s; null becomes empty.
        /// </summary>
        public static string SanitizeSearchText(this string str)
        {
            return EmptyIfNull(str).Replace("'", "''");
        }
    }
}
