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
			
		ILocalizationManager manager = new LocalizationManager(chosenLanguage);
		Manager = manager;

		SingletonGameObject<PersistentDataManager>.Instance.SetValue("localization_selectedLanguage", Manager.CurrentLanguageName);
	}
}
