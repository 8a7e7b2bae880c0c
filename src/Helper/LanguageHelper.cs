using System;
using System.IO;
using iAnyGo.Language;
using Newtonsoft.Json;

namespace iAnyGo.Helper
{
    public class LanguageHelper : ILocalization
    {
        static LanguageHelper Instance = null;

        private static readonly object _lock = new object();

        private LanguageInfo previousLanguage = null;

        public event ChangeLanguageEventHandle ChangeLanguageEvent;

        public LanguageInfo CurrentLanguage { get; private set; } = new LanguageInfo();

        public string CurrentLanguageName
        {
            get { return CurrentLanguage.Name; }
        }

        public static LanguageHelper GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new LanguageHelper();
                    }
                }
            }
            return Instance;
        }

        private LanguageHelper() { }

        /// <summary>
        /// Loads a language file and tells every listener; a file that cannot be read leaves the language as it was.
        /// </summary>
        public void LoadLanguageFile(string path)
        {
            LanguageInfo language;
            try
            {
                language = JsonConvert.DeserializeObject<LanguageInfo>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex, "Language file load failed: " + path);
                return;
            }
            previousLanguage = CurrentLanguage;
            CurrentLanguage = language;
            ChangeLanguageEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The text of the key in the current language; a missing key returns the key.
        /// </summary>
        public string GetString(string key)
        {
            string text;
            if (key != null && CurrentLanguage.Strings.TryGetValue(key, out text))
                return text;
            return key;
        }

        /// <summary>
        /// A text shown in the previous language becomes the same key's text in the current one;
        /// any other text stays as it is.
        /// </summary>
        public string UpdateText(string text)
        {
            if (previousLanguage == null || text == null)
                return text;
            foreach (var pair in previousLanguage.Strings)
            {
                if (pair.Value == text)
                    return GetString(pair.Key);
            }
            return text;
        }
    }
}
