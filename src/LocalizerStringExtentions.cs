using UnityEngine;

/// <summary>
/// Методы расширения для string. Используются для упрощения работы с текстами, требующими локализации
/// </summary>
public static class LocalizerStringExtentions
{
    /// <summary>
    /// Получить локализованный текст по тексту
    /// </summary>
    public static string Localize(this string str)
    {
        string localizedText = SingletonGameObject<LocalizationService>.Instance.Manager.GetLocalizedText(str);

        // Arabic text is reordered for display after lookup.
        if (SingletonGameObject<LocalizationService>.Instance.Manager.CurrentLanguageName.Equals("arabic"))
        {
            localizedText = FarsiCorrector.GetCorrectedFarsiString(localizedText);
        }

        if (localizedText.Equals(LocalizationManager.LocalizationErrorText))
        {
            // Logs the key as the caller passed it. The manager has already logged the trimmed
            // key.
            Debug.LogError("Failed to localize key '" + str + "'");
        }

        return localizedText;
    }
}
