/*
 * Declares language switching, a change notification and lookup of text by code.
 */
using System;

public interface ILocalizationManager
{
    Action EventLanguageChanged { get; set; }

    string CurrentLanguageName { get; }

    void ChangeLanguage(string languageName);

    string GetLocalizedText(string textCode);
}
