using UnityEngine;

/// <summary>
/// A fighter on the arena: its health, energy and the animation set it plays.
/// </summary>
public class Fighter : MonoBehaviour
{
    public string fighterName;
    public float maxHealth = 100f;
    public float health = 100f;
    public float maxEnergy = 100f;
    public float energy = 100f;
    public bool isBlocking;

    private AnimationSet m_currentSet;

    /// <summary>
    /// Frozen at the end of a fight; a frozen fighter plays no new set until StopFreeze or ResetFighter.
    /// </summary>
    private bool m_isFrozen;

    public void PlaySet(AnimationSet set, bool loop)
    {
        if (m_isFrozen || set == null)
            return;

        m_currentSet = set;
        Debug.Log(name + " plays " + set.name);
    }

    public AnimationSet GetCurrentSet()
    {
        return m_currentSet;
    }

    public void Freeze()
    {
        m_isFrozen = true;
    }

    public void StopFreeze()
    {
        m_isFrozen = false;
    }

    /// <summary>
    /// Full health and energy, and free to move, for a new fight.
    /// </summary>
    public void ResetFighter()
    {
        StopFreeze();
        health = maxHealth;
        energy = maxEnergy;
        isBlocking = false;
        m_currentSet = null;
    }
}
