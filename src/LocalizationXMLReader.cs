/*
 * Parses localization XML fetched through WWW and waits on it synchronously, so both methods
 * return only after the whole file has loaded. Read builds the key-to-text dictionary for one
 * language, and ReadLanguagesFromXML builds the list of available languages; both read every
 * element named language.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Xml;
using System;

public static class LocalizationXMLReader
{
    /// <summary>
    /// Read key-value pairs from xml file
    /// </summary>
    public static Dictionary<string, string> Read(string path)
    {
        XmlDocument doc = new XmlDocument();

        WWW www = new WWW(path);
        while (!www.isDone) {}

        using (var stream = new MemoryStream(www.bytes))
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;

            XmlReader reader = XmlReader.Create(stream, settings);
            doc.Load(reader);
        }

        Dictionary<string, string> dict = new Dictionary<string, string>();

        XmlNodeList languageNodes = doc.GetElementsByTagName("language");

        foreach (XmlNode languageNode in languageNodes)
        {
            // Each child of a language element is one entry: its trimmed key attribute is the key
            // and its inner text is the value. A child without that attribute, including a text
            // node, fails the lookup, is logged and is skipped.
            foreach (XmlNode item in languageNode.ChildNodes)
            {
                string code = null;
                try
                {
                    code = item.Attributes["key"].Value.Trim();
                }
                catch (Exception)
                {
                    Debug.LogError(item.InnerText);
                }

                if (code == null)
                {
                    continue;
                }

                // For a duplicate key the first value is kept, and later ones are only logged.
                if (dict.ContainsKey(code))
                {
                    Debug.LogError("LocalizationXMLReader: dublicate key {" + code + "}");
                }
                else
                {
                    dict.Add(code, item.InnerText);  
                }              
            }
        }

        return dict;
    }

    /// <summary>
    /// Read available languages and their localized names from xml file
    /// </summary>
    public static List<LocalizationLanguage> ReadLanguagesFromXML(string path)
    {
        List<LocalizationLanguage> languageList = new List<LocalizationLanguage>();

        XmlDocument doc = new XmlDocument();

        WWW www = new WWW(path);
        while (!www.isDone) { }

        using (var stream = new MemoryStream(www.bytes))
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;

            XmlReader reader = XmlReader.Create(stream, settings);
            doc.Load(reader);
        }

        XmlNodeList languageNodes = doc.GetElementsByTagName("language");

        foreach (XmlNode languageNode in languageNodes)
        {
            // Both attributes are required and are trimmed; a missing one throws, and the
            // exception is not caught here.
            languageList.Add(new LocalizationLanguage(languageNode.Attributes["name"].Value.Trim(), languageNode.Attributes["localizedName"].Value.Trim()));
        }

        return languageList;
    }
}
