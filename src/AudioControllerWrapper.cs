using UnityEngine;

/// <summary>
/// Plays the game's sounds by name while the sound setting is on. Nothing is heard here, so it
/// prints what it plays.
/// </summary>
public class AudioControllerWrapper : MonoBehaviour
{
    public static AudioControllerWrapper runtime;

    private void Awake()
    {
        runtime = this;
    }

    private void OnDestroy()
    {
        runtime = null;
    }

    public void PlaySound(string soundName, bool loop = false, bool stopOthers = false)
    {
        if (!GlobalDataKeeper.runtime.curConfig.isSoundVolume)
            return;

        Debug.Log("PlaySound " + soundName);
    }
}
