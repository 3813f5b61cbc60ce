/*
 * Replays particles and the base animator trigger at random intervals and, in GUI offset mode,
 * slides its RectTransform along X while fading the tint alpha and resizing it. Start sets up the
 * RectTransform, the image and a private material copy before the flare coroutine uses them. Each
 * coroutine repeats by starting a fresh copy of itself.
 */
using UnityEngine;
using System.Collections;

public class EnviromenGUIEffect : EnvironmentObject {

	public ParticleSystem ParticleEffect;
	public Vector2 MinMaxRandom; 
	public float maxAlpha = 0.6f;
	public Vector2 MinMaxHeight = Vector2.zero;

	private RectTransform Rect;
	private float StartRectX;

	private UnityEngine.UI.Image image;

	protected override void Start()
	{
		base.Start();
		StartCoroutine(PlayEffect());
		if(animOffset == AnimateOffset.GUI )
		{
			Rect = GetComponent<RectTransform>();
			if(Rect)
			{
				StartRectX = Rect.localPosition.x;
				StartCoroutine(PlayFlareEffect());
				image = GetComponent<UnityEngine.UI.Image>();
				if(image)
				{
					image.material = Instantiate(image.material);
				}

			}

		}
	}

	/// <summary>
	/// OnEnable runs before Start on the first activation, while Rect is still unset, so that first
	/// call ends at once; later re-enables restart the slide.
	/// </summary>
	void OnEnable()
	{
		StartCoroutine(PlayFlareEffect());
	}

	void OnDestroy()
	{
		// The material copy made in Start is this image's own, so it goes with it.
		if(image)
		{
			Destroy(image.material);
		}
	}

	public override void PlaySingleAnimation ()
	{
		base.PlaySingleAnimation ();
	}

	/// <summary>
	/// Waits a random time between MinMaxRandom.x and MinMaxRandom.y seconds between plays, so it
	/// keeps going for as long as the object stays active.
	/// </summary>
	IEnumerator PlayEffect()
	{
		if(ParticleEffect)
		{
			ParticleEffect.Play();
		}
		this.PlaySingleAnimation();
		yield return new WaitForSeconds(Random.Range(MinMaxRandom.x , MinMaxRandom.y));
		StartCoroutine(PlayEffect());
		yield return null;
	}

	IEnumerator PlayFlareEffect()
	{
		if(Rect)
		{
			float CurrentRectX = Rect.localPosition.x;
			while(CurrentRectX < Mathf.Abs(StartRectX))
			{
				CurrentRectX = Rect.localPosition.x;
				// Fade falls from 1 to 0 as |x| nears |StartRectX|: with StartRectX -200 and x
				// -100, fade is 0.5 and alpha is 0.3 at maxAlpha 0.6, and the size is sin(pi*0.25)
				// ≈ 0.71 of MinMaxHeight.
				float fadeFactor = 1 - Mathf.Abs(CurrentRectX / StartRectX); 
				fadeFactor = Mathf.Clamp01(fadeFactor); 
				Vector3 newPosition = new Vector3(CurrentRectX + Time.deltaTime*OffsetSpeed , 0 , 0);
				if(MinMaxHeight != Vector2.zero)
				{
					Vector2 newSize = Vector2.Lerp(Vector2.zero , MinMaxHeight , Mathf.Sin(Mathf.PI * fadeFactor * 0.5f));
					Rect.sizeDelta = newSize;
				}

				Rect.localPosition = newPosition;
				if(image)
				{
					Color col = image.material.GetColor("_TintColor");
					col.a = maxAlpha * fadeFactor;
					image.material.SetColor("_TintColor" , col);
				}
				yield return null;
			}

			yield return new WaitForSeconds(Random.Range(MinMaxRandom.x , MinMaxRandom.y));
			Rect.localPosition = new Vector3(StartRectX , 0 , 0);
			StartCoroutine(PlayFlareEffect());
			yield return null;
		}
	}
}
