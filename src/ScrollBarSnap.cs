/*
 * Snaps a UI Scrollbar to one of screenSize evenly spaced stops between 0 and 1 when ScreenSnap is
 * called, using stops precomputed in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarSnap : MonoBehaviour 
{
    #region public fields

    public Scrollbar mainScrollbar;
    public int screenSize = 9;

    #endregion
    #region private fields

    private int snapValue = 4;
    private float screenSteps;
    private float[] screenScrollValue;

    #endregion
    #region private methods

    private void Start()
    {
        // With screenSize 9 the step is 1/8 = 0.125, giving stops 0, 0.125, 0.25 and so on up to
        // 1.
        screenSteps = 1f / (screenSize - 1);
        screenScrollValue = new float[screenSize];
        for (int i = 0; i < screenScrollValue.Length; i++)
        {
            screenScrollValue[i] = screenSteps * i;
        }
    }

    #endregion
    #region public methods

    public void ScreenSnap()
    {
        for (int i = 0; i < screenScrollValue.Length; i++)
        {
            // The window is a quarter step either side of each stop, so windows never overlap:
            // with step 0.125, 0.52 lies within 0.5 ± 0.03125 and snaps to 0.5, but 0.55 stays.
            if(mainScrollbar.value <= screenScrollValue[i] + (screenSteps / snapValue) 
                && mainScrollbar.value >= screenScrollValue[i] - (screenSteps / snapValue))
            {
                mainScrollbar.value = screenScrollValue[i];
            }
        }
    }

    #endregion
}
