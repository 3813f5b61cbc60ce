using UnityEngine;

/// <summary>
/// The player's character in the menus. selectedCopy is the copy of the selected profile that the
/// inventory dresses the character in before anything is worn.
/// </summary>
public class PlayerEditor : MonoBehaviour
{
    public static PlayerEditor runtime;

    public CharacterLoader characterPrefab;

    public PlayerProfile selectedCopy;

    void Awake()
    {
        runtime = this;
    }
}
