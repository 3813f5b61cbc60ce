/*
 * Bobs the object vertically: local y is set to offset + sin(Time.time * speed) * amplitude,
 * keeping x and z, in Awake, Start and every Update.
 */
using UnityEngine;

public class CursorOscillation : MonoBehaviour
{
    public float speed = 1f;
    public float amplitude = 1f;
    public float offset = 1f;

    private void Awake ()
    {
        Oscillate();
    }

    private void Start()
    {
        Oscillate();
    }

    private void Update()
    {
        Oscillate();
    }

    private void Oscillate()
    {
        transform.localPosition = new Vector3(
            transform.localPosition.x, 
            offset + Mathf.Sin(Time.time * speed) * amplitude,
            transform.localPosition.z
            );
    }
}
