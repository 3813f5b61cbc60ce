/*
 * Deactivates its GameObject on Awake; SetEnabled and SetDisabled switch the object's active state
 * afterwards.
 */
using UnityEngine;

public class DisableOnAwake : MonoBehaviour
{
    void Awake()
    {
        SetDisabled();
    }

    public void SetEnabled()
    {
        gameObject.SetActive(true);
    }

    public void SetDisabled()
    {
        gameObject.SetActive(false);
    }

}
