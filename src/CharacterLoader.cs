using System;
using UnityEngine;

/// <summary>
/// The character model of the player editor. Loading dresses it in the editor's profile copy and reports
/// when it is done; nothing is drawn here, so the load is done at once.
/// </summary>
public class CharacterLoader : MonoBehaviour
{
    public event Action<CharacterLoader> EventCharacterLoaded;

    public void LoadCharacter()
    {
        if (EventCharacterLoaded != null)
        {
            EventCharacterLoaded(this);
        }
    }
}
