/*
 * Base behaviour for scenery objects. Each frame it scrolls the renderer's main texture offset
 * along the chosen axes, and it fires an animator Play trigger on request. It can also give each
 * legacy Animation clip a random speed and loop through random clips between idle pauses.
 * Subclasses override Start and call base first so these fields are set.
 */
using UnityEngine;
using System.Collections;

public class EnvironmentObject : MonoBehaviour 
{
	public enum AnimateOffset
	{
		none,
		X,
		Y,
		XY,
		GUI
	}
	public string ObjectName = string.Empty;
	public Animator animator;
	public AnimateOffset animOffset;
	public float OffsetSpeed;
	public string idleAnimationName = "idle";
	private Renderer rend;

	//Animation 
	private Animation animationControl;

	public bool PlayRandomAnimation;
	public Vector2 MaxMinAnimationSpeed = Vector2.zero;

	protected virtual void Start()
	{
		// Any mode other than none, GUI included, fetches the renderer; without one, Update leaves
		// the texture alone.
		if((int)animOffset> 0)
		{
			rend = GetComponent<Renderer>();
		}
		animationControl = GetComponent<Animation>();
		//set speed
		if( MaxMinAnimationSpeed != Vector2.zero && animationControl != null)
		{
			// Each state draws its own speed, so copies of the same object drift out of step.
			foreach (AnimationState animState in animationControl)
			{
				animState.speed = Random.Range(MaxMinAnimationSpeed.x , MaxMinAnimationSpeed.y);
			}
		}

		if(PlayRandomAnimation)
		{
				StartCoroutine(SetAnimation(idleAnimationName , idleAnimationName));
		}
	}

	protected virtual void Update()
	{
		if(rend)
		{
			float newxPosition = rend.material.GetTextureOffset("_MainTex").x;
			if(animOffset == AnimateOffset.X || animOffset == AnimateOffset.XY )
			{
				newxPosition+=OffsetSpeed* Time.deltaTime;
				// The offset wraps to 0 once it passes 1, keeping it within one texture repeat.
				if(newxPosition > 1)
				{
					newxPosition = 0;
				}
			}
			float newyPosition = rend.material.GetTextureOffset("_MainTex").y;
			if(animOffset == AnimateOffset.Y || animOffset == AnimateOffset.XY)
			{
				newyPosition += OffsetSpeed * Time.deltaTime;
				if(newyPosition > 1)
				{
					newyPosition=0;
				}
			}
			rend.material.SetTextureOffset("_MainTex" , new Vector2(newxPosition ,newyPosition));
		}
	}

	public virtual void PlaySingleAnimation()
	{
		if(animator)
		{
			animator.SetTrigger("Play");
		}
	}

	/// <summary>
	/// Plays clip for three quarters of its length, crossfades to idle and waits 1.5–5 seconds,
	/// then picks a random state by index, with the upper bound exclusive, and starts a new copy of
	/// itself.
	/// </summary>
	IEnumerator SetAnimation(string clip , string idle )
	{
		animationControl.CrossFade(clip);
		yield return new WaitForSeconds(animationControl.GetClip(clip).length*0.75f);
		animationControl.CrossFade(idle);
		yield return new WaitForSeconds(Random.Range(1.5f , 5));
		string newClipName = string.Empty;
		int newClipIndx = Random.Range(0 , animationControl.GetClipCount());
		int indx = 0;
		foreach (AnimationState animState in animationControl)
		{
			if(indx == newClipIndx )
			{
				newClipName = animState.name;
				break;
			}
			indx++;
		}
		StartCoroutine(SetAnimation(newClipName, idle));
		yield return null;
	}
}
