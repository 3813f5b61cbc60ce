/*
 * Forwards its click to whatever is subscribed to EventClicked, which the daily tasks panel uses
 * to offer an extra task.
 */
using System;
using UnityEngine;

public class UIAddDailyTaskForAdElement : MonoBehaviour
{
    public Action EventClicked;

    public void OnClick()
    {
        EventClicked.SafeInvoke();
    }
}
