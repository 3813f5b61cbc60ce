/*
 * Sets the text of an assigned UI Text component.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorlSpaceTextMessage : MonoBehaviour
{
    [SerializeField]
    private Text TextObject;

    public void SetText(string text)
    {
        TextObject.text = text;
    }
}
