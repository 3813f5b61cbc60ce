/*
 * Draws the frame rate as a white label near the top-left corner, computed each GUI pass as 1 /
 * Time.smoothDeltaTime.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
    private GUIStyle style = new GUIStyle();

    private void Awake ()
    {
        style.fontSize = 20;
        style.normal.textColor = Color.white;
    }

    void OnGUI()
    {
        float fps = 1.0f / Time.smoothDeltaTime;
        GUI.Label(new Rect(10, 5, 50, 20), fps.ToString("#,##0.0 fps"), style);
    }
}
