/*
 * Tests the shared LanguageHelper and the LocalConfigHelper through their public calls. They cover
 * a switch between language files, with its event, its translated strings, the fallbacks for
 * unknown keys and texts, and the matching culture. They also cover a failed load and a config
 * value read back by a new instance. LanguageHelper is one shared instance, so each language test
 * loads English first.
 */
using System;
using System.IO;
using iAnyGo.Helper;
using Xunit;

namespace iAnyGo.Tests
{
    public class LanguageTests
    {
        private static string LanguageFile(string name)
        {
            // The path points into the Language folder under the test output directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language\\" + name + ".json");
        }

        [Fact]
        public void LanguageSwitchRaisesEventAndAnswersInTheNewLanguage()
        {
            LanguageHelper helper = LanguageHelper.GetInstance();
            helper.LoadLanguageFile(LanguageFile("English"));
            // The English text is kept so that UpdateText can later map text already on screen to
            // its new-language form.
            string shown = helper.GetString("Button_UpgradeNow");
            int raised = 0;
            ChangeLanguageEventHandle handler = (s, e) => raised++;
            helper.ChangeLanguageEvent += handler;
            try
            {
                helper.LoadLanguageFile(LanguageFile("Deutsch"));
            }
            finally
            {
                // Removing the handler in finally stops the shared instance from raising this
                // counter during later loads, even if the load throws.
                helper.ChangeLanguageEvent -= handler;
            }

            Assert.Equal(1, raised);
            Assert.Equal("Deutsch", helper.CurrentLanguageName);
            Assert.Equal("Jetzt upgraden", helper.GetString("Button_UpgradeNow"));
            Assert.Equal("Jetzt upgraden", helper.UpdateText(shown));
            // Unknown texts and keys come back unchanged rather than as null.
            Assert.Equal("not a known text", helper.UpdateText("not a known text"));
            Assert.Equal("No_Such_Key", helper.GetString("No_Such_Key"));
            Assert.Equal("dd.MM.yyyy", helper.CurrentLanguage.LanguageCulture.DateTimeFormat.ShortDatePattern);
            // English is restored so later tests see the usual starting language.
            helper.LoadLanguageFile(LanguageFile("English"));
        }

        [Fact]
        public void UnreadableLanguageFileKeepsTheLanguage()
        {
            LanguageHelper helper = LanguageHelper.GetInstance();
            helper.LoadLanguageFile(LanguageFile("English"));
            helper.LoadLanguageFile(LanguageFile("NoSuchLanguage"));
            Assert.Equal("English", helper.CurrentLanguageName);
        }

        [Fact]
        public void KeepDataChoiceOutlivesARestart()
        {
            // A fresh random key keeps earlier runs' stored values from matching, because the
            // config persists on disk.
            string key = Guid.NewGuid().ToString("N") + "_Downgrade";
            LocalConfigHelper.GetInstance().AddNewConfigInfo(key, false.ToString());
            Assert.Equal("False", LocalConfigHelper.GetInstance().GetConfigInfo(key));

            // A new instance reads Config\Config.json again, as the next start does.
            var restarted = (LocalConfigHelper)Activator.CreateInstance(typeof(LocalConfigHelper), true);
            Assert.Equal("False", restarted.GetConfigInfo(key));
            // A key that was never stored reads as null.
            Assert.Null(restarted.GetConfigInfo(key + "_missing"));
        }
    }
}
