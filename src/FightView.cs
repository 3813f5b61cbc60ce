/*
 * Drives the pre-fight countdown. OnStartFightEvent starts the countdown animation and turns off
 * camera blur, and AfterCountDownEvent waits one second of scaled time before starting the fight,
 * first in FightTestEditor and then in the fight canvas controller.
 */
using UnityEngine;
using System.Collections;
using ImgConst;

public class FightView : MonoBehaviour
{
	#region ================| Inspector |================
	[SerializeField]
	private Animator animator;
	#endregion

	public void OnStartFightEvent()
	{
		animator.SetTrigger("StartCountdown");
		CameraEffects.Instance.BlurEnabled = false;
	}
    
    public void AfterCountDownEvent()
    {
        StartCoroutine(StartFight());
    }

    IEnumerator StartFight()
    {
        yield return new WaitForSeconds(1f);
        FightTestEditor.runtime.StartGPFight();
        UIFightCanvasController.instance.StartFight();
    }
}
