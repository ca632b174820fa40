/*
 * Holds regular expression pattern constants for MAC addresses, URLs, emails and version numbers.
 */
namespace Constants
{
    public static class RegularExpressions
    {
        /// <summary>
        /// Accepts 00-1A-2B-3C-4D-5E or 001A.2B3C.4D5E forms; it is unanchored, so it also matches
        /// inside longer text.
        /// </summary>
        public const string MACAddress = @"(([0-9A-Fa-f]{2}[-]){5}[0-9A-Fa-f]{2})|(([0-9A-Fa-f]{4}\.){2}[0-9A-Fa-f]{4})";
        public const string URL = @"[(http(s)?):\/\/(www\.)?a-zA-Z0-9@:%._\+~#=]{2,256}\.[a-z]{2,6}\b([-a-zA-Z0-9@:%_\+.~#?&//=]*)";
        public const string Email = @"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$";
        public const string VersionNumber = @"\d{1,2}\.\d{1,2}\.\d{1,3}$";
    }
}
