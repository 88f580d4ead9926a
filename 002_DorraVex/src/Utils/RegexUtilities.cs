using System.Text.RegularExpressions;

namespace DorraVex.Utils
{
    /// <summary>
    /// Prüfungen von Eingaben mit regulären Ausdrücken.
    /// </summary>
    public static class RegexUtilities
    {
        /// <summary>
        /// True for an address of the form name@domain.tld.
        /// </summary>
        public static bool IsEmail(string s)
        {
            if (s == null)
            {
                return false;
            }
            return Regex.IsMatch(s, @"^[A-Za-z0-9._%+\-]+@([A-Za-z0-9\-]+\.)+[A-Za-z]{2,}$");
        }
    }
}
