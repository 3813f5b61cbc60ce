/*
 * Buttons for switching the localization between Russian and English at runtime. Each switch
 * reloads the dictionary through the shared manager and then stores the resulting language name
 * under the key that LocalizationService reads at startup.
 */
using UnityEngine;

/// <summary>
/// Отладочный класс для тестирования локализаций.
/// </summary>
public class LanguageDebugger : MonoBehaviour
{
    public void SwitchToRus()
    {
        SingletonGameObject<LocalizationService>.Instance.Manager.ChangeLanguage("russian");
        SaveSelectedLanguageToPersistentData();
    }

    public void SwitchToEng()
    {
        SingletonGameObject<LocalizationService>.Instance.Manager.ChangeLanguage("english");
        SaveSelectedLanguageToPersistentData();
    }

    private void SaveSelectedLanguageToPersistentData()
    {
        SingletonGameObject<PersistentDataManager>.Instance.SetValue("localization_selectedLanguage", SingletonGameObject<LocalizationService>.Instance.Manager.CurrentLanguageName);
    }
}
