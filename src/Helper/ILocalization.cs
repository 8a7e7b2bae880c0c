/*
 * Declares a localization contract that loads a language file and raises a language-change event.
 */
using System;
using System.Windows.Controls;

namespace iAnyGo.Helper
{
    public delegate void ChangeLanguageEventHandle(Object sender, EventArgs args);

    public interface ILocalization
    {
        void LoadLanguageFile(string path);
        event ChangeLanguageEventHandle ChangeLanguageEvent;
    }
}
