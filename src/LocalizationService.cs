/*
 * Creates the localization manager at startup from the language saved in persistent data, or from
 * the system language name if none is saved. It then saves the language the manager resolved, so a
 * fallback choice persists.
 */
using UnityEngine;

public class LocalizationService : SingletonGameObject<LocalizationService>
{
	public ILocalizationManager Manager { get; private set; }

	protected override void Init()
	{
	    base.Init();

		string chosenLanguage;
		if (!SingletonGameObject<PersistentDataManager>.Instance.TryGetValue("localization_selectedLanguage", out chosenLanguage))
		{
			chosenLanguage = Application.systemLanguage.ToString();
		}
			
		Manager = new LocalizationManager(chosenLanguage);

		SingletonGameObject<PersistentDataManager>.Instance.SetValue("localization_selectedLanguage", Manager.CurrentLanguageName);
	}
}
