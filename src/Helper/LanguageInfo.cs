using System.Collections.Generic;
using System.Globalization;

namespace iAnyGo.Language
{
    /// <summary>
    /// One language file of the Language folder: its name, culture and texts by key.
    /// </summary>
    public class LanguageInfo
    {
        public string Name { get; set; }

        public string Culture { get; set; }

        public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();

        public CultureInfo LanguageCulture
        {
            get { return string.IsNullOrEmpty(Culture) ? CultureInfo.InvariantCulture : new CultureInfo(Culture); }
        }
    }
}
