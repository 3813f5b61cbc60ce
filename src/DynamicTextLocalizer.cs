using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Используется для локализации текстов, которые выводят значения переменных, неизвестных при старте. Например, DynamicTextLocalizer будет использована для локализации строк типа "Welcome, {0}" (вместо {0} подставляется значение)
/// </summary>
public class DynamicTextLocalizer : TextLocalizer
{
    private string[] m_values = new string[0];

    public void SetValues(params string[] values)
    {
        // The values are kept so that every later Localize call reuses them.
        m_values = values;

        Localize();
    }

    protected override void Localize()
    {
        // Until SetValues supplies arguments, calls from Awake and from language changes leave the
        // text as it is.
        if (m_values.Length == 0)
        {
            return;
        }

        string text = m_code.Localize();
        string[] args = new string[m_values.Length];
        for (int i = 0; i < m_values.Length; i++)
        {
            // Each value is itself looked up as a localization key before it is substituted.
            args[i] = m_values[i].Localize();
        }

        m_localizingText.text = string.Format(text, args);
    }
}
