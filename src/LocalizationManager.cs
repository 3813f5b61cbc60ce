/*
 * Loads the list of available languages, and one key-to-text dictionary for the selected language,
 * from XML files under StreamingAssets/Localizations, and answers text lookups from that
 * dictionary. Language names are lowercased before matching, so the names in languages.xml must be
 * lowercase to be found. Switching language replaces the dictionary, updates the current name and
 * then raises EventLanguageChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : ILocalizationManager
{
    public const string LocalizationErrorText = "LOCALIZATION KEY HAS NOT BEEN FOUND";

    private const string m_defaultLanguageName = "english";
    private const string m_localizationsPath = "Localizations";
    private const string m_localizationFileExtention = ".xml";
    private const string m_localizationLanguagesFileName = "languages.xml";

    private Dictionary<string, string> m_localizedTextDictionary;

    public LocalizationManager(string initLanguageName)
    {
        string languageToInit = initLanguageName.ToLower();

        // This must run before IsLanguageAvailable, which searches the list it fills.
        LoadAvailableLanguages();

        // An unknown name falls back to english. For example, a system language of German becomes
        // german, and if languages.xml lists no german, english is loaded.
        if (!IsLanguageAvailable(languageToInit))
        {
            Debug.LogError("LocalizationManager: language " + languageToInit + " not found among available languages. " +
                "LocalizationManager: switched to default language: " + m_defaultLanguageName.ToLower());

            languageToInit = m_defaultLanguageName.ToLower();
        }

        LoadLocalizedDictionary(languageToInit);
        CurrentLanguageName = languageToInit;
    }

    public Action EventLanguageChanged { get; set; }

    public string CurrentLanguageName { get; private set; }

    public List<LocalizationLanguage> LocalizationLanguagesList { get; private set; }

    private void LoadAvailableLanguages()
    {
        string path = Application.streamingAssetsPath + "/" + m_localizationsPath + "/" + m_localizationLanguagesFileName;

        LocalizationLanguagesList = LocalizationXMLReader.ReadLanguagesFromXML(path);
    }

    /// <summary>
    /// Change language and load its localization to manager
    /// </summary>
    public void ChangeLanguage(string languageName)
    {
        string languageToSwitch = languageName.ToLower();

        // Unlike the constructor, this method throws on an unknown name, and the current language
        // stays unchanged.
        if (!IsLanguageAvailable(languageToSwitch))
        {
            throw new ArgumentException("Localization file " + languageToSwitch + " not found");
        }

        LoadLocalizedDictionary(languageToSwitch);
        CurrentLanguageName = languageToSwitch;

        // The event is raised only after the new dictionary and name are in place, so handlers
        // read the new language.
        EventLanguageChanged.SafeInvoke();
    }

    /// <summary>
    /// Get value by key from currently selected language localization
    /// </summary>
    public string GetLocalizedText(string textCode)
    {
        string localizedText;

        // Keys are trimmed here just as the reader trims them, so whitespace around a key does not
        // affect the lookup.
        if (m_localizedTextDictionary.TryGetValue(textCode.Trim(), out localizedText))
        {
            return localizedText;
        }
        Debug.LogError("Localization is missing for key '" + textCode.Trim() + "'");
        // Callers detect a missing key by comparing the result with this constant.
        return LocalizationErrorText;
    }

    /// <summary>
    /// Loads localized language dictionary from file. Should be called on language select
    /// </summary>
    private void LoadLocalizedDictionary(string languageName)
    {
        string path = Application.streamingAssetsPath + "/" + m_localizationsPath + "/" + languageName + m_localizationFileExtention;
        m_localizedTextDictionary = LocalizationXMLReader.Read(path);
    }

    /// <summary>
    /// Checks if language is available in localization manager. Arguments should always be sent in lowercased format
    /// </summary>
    private bool IsLanguageAvailable(string languageName)
    {
        return LocalizationLanguagesList.Exists(x => x.LanguageName.Equals(languageName));
    }
}
