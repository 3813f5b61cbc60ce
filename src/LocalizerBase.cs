/*
 * Base for components that localize themselves. Awake applies the current language at once and
 * subscribes to the manager's language-changed event, and OnDestroy unsubscribes so destroyed
 * components stop being called.
 */
using UnityEngine;

public abstract class LocalizerBase : MonoBehaviour
{
    protected abstract void Localize();

    protected virtual void Awake()
    {
        Localize();

        ILocalizationManager localizationManager = SingletonGameObject<LocalizationService>.Instance.Manager;
        localizationManager.EventLanguageChanged += Localize;
    }

    protected virtual void OnDestroy()
    {
        ILocalizationManager localizationManager = SingletonGameObject<LocalizationService>.Instance.Manager;
        localizationManager.EventLanguageChanged -= Localize;
    }
}
