using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Локализатор для UI-текста. Вешается на GameObject с Text-компонентом.
/// </summary>
[RequireComponent(typeof(Text))]
public class TextLocalizer : LocalizerBase
{
    protected Text m_localizingText;
    [SerializeField]
    protected string m_code; //localization key to get localized text from localization file

    protected override void Awake()
    {
        // The Text must be fetched before base.Awake, because that calls Localize immediately.
        m_localizingText = GetComponent<Text>();

        base.Awake();
    }

    protected override void Localize()
    {
        m_localizingText.text = m_code.Localize();
        if (m_localizingText.text.Equals(LocalizationManager.LocalizationErrorText))
        {
            // Passing this as the log context points the message at this component in the editor.
            Debug.LogError("Failed to localize key '" + m_code + "'", this);
        }
    }
}
