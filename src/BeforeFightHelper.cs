/*
 * Prepares the fight canvas and moves the camera to the level's fight point, at most once per
 * helper.
 */
using UnityEngine;

public class BeforeFightHelper : MonoBehaviour
{
	private bool isEnabled = false;
	
	public void EnableBeforeFight()
	{
		if (isEnabled)
			return;

        UIFightCanvasController.instance.PrepareFight();

	    // When ML_SavedInfoHelper.runtime is null, PrepareFight still runs but isEnabled stays
	    // false, so a later call repeats it.
	    if (ML_SavedInfoHelper.runtime != null)
	    {
	        string fightPointName = ML_SavedInfoHelper.runtime.level.GetFightPointName();
	        int fightPointIndex = LevelControllerNew.runtime.PointIndexByName(fightPointName);
            // Camera point numbers are one higher than the level's point index.
            CameraController.runtime.SetPointByNum(fightPointIndex + 1);
	        isEnabled = true;
	    }
	}
}
