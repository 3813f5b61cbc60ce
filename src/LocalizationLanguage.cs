/// <summary>
/// Holds a language's internal name, used for lookup and as the localization file name, together
/// with its display name. The second constructor copies both values from another instance.
/// </summary>
public class LocalizationLanguage
{
    public LocalizationLanguage(string languageName, string localizedLanguageName)
    {
        LanguageName = languageName;
        LocalizedLanguageName = localizedLanguageName;
    }

    public LocalizationLanguage(LocalizationLanguage localizationLanguage)
    {
        LanguageName = localizationLanguage.LanguageName;
        LocalizedLanguageName = localizationLanguage.LocalizedLanguageName;
    }

    public string LanguageName { get; private set; }

    public string LocalizedLanguageName { get; private set; }
}
