/*
 * Ends the current fight from the pause menu, surrendering in a PvP session against a real
 * opponent or counting a loss otherwise. It then resets timeScale to 1, which pausing may have set
 * to 0.
 */
using UnityEngine;

public class PauseMainView : MonoBehaviour
{
    public void ExitGame()
    {
        if (GameplayController.runtime.IsPvPAndNotBotSession)
        {
            FightController.instance.Surrender();
        }
        else
        {
            FightTestEditor.runtime.Loose();
        }

        Time.timeScale = 1;
    }
}
