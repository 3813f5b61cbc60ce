using UnityEngine;

/// <summary>
/// One live instance per type: Instance finds it or builds its object (wired, as a scene would hold it).
/// Init runs once, from Awake or, when a subclass hides Awake, on the first Instance access.
/// </summary>
public class SingletonGameObject<T> : MonoBehaviour where T : SingletonGameObject<T>
{
    private static T s_instance;

    private bool m_initialized;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<T>();
                if (s_instance == null)
                {
                    s_instance = (T)Wiring.Add(typeof(T));
                }
            }
            s_instance.InitOnce();
            return s_instance;
        }
    }

    protected virtual void Init()
    {
    }

    private void Awake()
    {
        if (s_instance == null)
        {
            s_instance = (T)this;
        }
        InitOnce();
    }

    private void InitOnce()
    {
        if (!m_initialized)
        {
            m_initialized = true;
            Init();
        }
    }
}
