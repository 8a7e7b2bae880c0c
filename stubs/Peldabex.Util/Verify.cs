// Stand-in for the vendor's Verify utility: checks the form of an e-mail address.
using System.Text.RegularExpressions;

namespace Peldabex.Util
{
    public static class Verify
    {
        public static bool IsEmail(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
