using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Solralia.Common.Utility
{
    /// <summary>
    /// String and model helpers for validation, search and trimming.
    /// </summary>
    public static class ValidationUtilityExtensions
    {
        public static bool IsMacAddress(this string macAddress)
        {
            // Null, empty or whitespace input is never a MAC address.
            if (string.IsNullOrWhiteSpace(macAddress)) return false;

            // Accepts six hyphen-separated pairs or three dot-separated groups of four. The
            // pattern is anchored, so the whole string must match, and colon separators do not
            // match.
            var macRegex = new Regex(@"^(([0-9A-Fa-f]{2}[-]){5}[0-9A-Fa-f]{2})$|^(([0-9A-Fa-f]{4}\.){2}[0-9A-Fa-f]{4})$");
            return macRegex.IsMatch(macAddress);
        }
        /// <summary>
        /// Validates the respective model
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <returns>False if any errors are found in validation.  True if there are no errors.</returns>
        public static bool IsValid<T>(this T model)
        {
            List<ValidationResult> errors = new();


            if (model == null) 
                return false;

            try
            {
                // Validates every property, not only the Required ones. Any exception counts as
                // invalid.
                Validator.TryValidateObject(model, new ValidationContext(model), errors, validateAllProperties: true);
                return !errors.Any();
            }
            catch {
                return false;
            }
            


        }

        /// <summary>
        /// Search list object for a contained search term
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="search">Search term to filter on</param>
        /// <returns></returns>
        public static IEnumerable<T> SearchListForString<T>(this IEnumerable<T> list, string search) =>
            list.Where(m => m.GetType().GetProperties().Any(x => x.GetValue(m, null) != null && x.GetValue(m, null).ToString().Contains(search, StringComparison.CurrentCultureIgnoreCase)));

        /// <summary>
        /// Executes .Trim on any attribute of the object that is a string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        public static void TrimStrings<T>(this T model)
        {
            // Only public properties declared as string are trimmed.
            var properties = model.GetType().GetProperties().Where(p => p.PropertyType == typeof(string));

            foreach (var prop in properties)
            {
                // Null values are left as they are. A property without a setter throws on
                // SetValue.
                var val = string.IsNullOrEmpty(prop.Name) ? null : (string)prop.GetValue(model, null);

                if (val is not null)
                {
                    prop.SetValue(model, val.Trim(), null);
                }
            }
        }

        public static bool IsEmail(this string emailaddress)
        {
            try
            {
                // A null, empty or whitespace address is invalid. Otherwise only a FormatException
                // means invalid.
                if (string.IsNullOrWhiteSpace(emailaddress)) return false;
                MailAddress m = new(emailaddress);

                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
