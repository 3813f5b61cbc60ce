/*
 * Shows only the objects assigned to the current language and hides the rest, showing a separate
 * fallback object when no entry matches. LocalizerBase runs this again on each language change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Обычный локализатор для GameObject'ов. При старте отображает GameObject'ы, локализованные на текущий выбранный язык.
/// </summary>
public class ObjectLocalizer : LocalizerBase
{
    [SerializeField]
    private List<LocalizableObject> m_localizableObjectsList;
    [SerializeField]
    private GameObject m_notLocalizedObject;

    protected override void Localize()
    {
        bool objectIsLocalized = false;
        foreach (LocalizableObject localizableObject in m_localizableObjectsList)
        {
            // The match is exact and case-sensitive against the manager's lowercased name, so
            // entries must use names such as russian; if several entries share a language, all of
            // them are shown.
            if (localizableObject.Language.Equals(SingletonGameObject<LocalizationService>.Instance.Manager.CurrentLanguageName))
            {
                objectIsLocalized = true;
                localizableObject.Object.SetActive(true);
            }
            else
            {
                localizableObject.Object.SetActive(false);
            }
        }

        // An empty list also shows the fallback object.
        if (!objectIsLocalized)
        {
            m_notLocalizedObject.SetActive(true);
        }
        else
        {
            m_notLocalizedObject.SetActive(false);
        }
    }

    [Serializable]
    private class LocalizableObject
    {
        [SerializeField]
        private GameObject m_localizedObject;
        [SerializeField]
        private string m_language = string.Empty;

        public string Language
        {
            get { return m_language; }
        }

        public GameObject Object
        {
            get { return m_localizedObject; }
        }
    }
}
