/*
 * Attaches itself to the main camera as a screen-wide quad and plays one of three overlay effects.
 * The chosen effect is shown with a random texture offset. Its tint moves toward a target color
 * until Timer expires, then fades toward transparent. This whole object is destroyed after the
 * effect's lifetime.
 */
using UnityEngine;

public class ScreenEffectsController : MonoBehaviour {

	public GameObject ScreenColorEffect;
	public GameObject ScreenBloodEffect;
	public GameObject ScreenDamageEffect;

	private Color TargetColor;
	private Material material;
	private float Timer = 0;

	// Use this for initialization
	void Start () {
		
		transform.parent = Camera.main.transform;
		transform.localPosition = new Vector3 (0, 0, 0.6f);
		transform.localRotation = Quaternion.identity;
		
		// Stretches the width by the aspect ratio, so a 1920x1080 screen gives about 1.78 and the
		// quad spans the view.
		var screenWidthScale = (float)Screen.width / (float)Screen.height;
		transform.localScale = new Vector3 (screenWidthScale, 1, 1);
	}

	// Update is called once per frame
	void Update () {

		if (material != null) 
		{
			if(Time.time < Timer)
			{
				var color = material.GetColor("_TintColor");
				material.SetColor("_TintColor", Color.Lerp(color, TargetColor, Time.deltaTime * 14));
			}
			else
			{
				// Keeps the current RGB but aims for zero alpha, fading out more slowly than the
				// tint moved in.
				TargetColor = material.GetColor("_TintColor");
				TargetColor.a = 0;
				var color = material.GetColor("_TintColor");
				material.SetColor("_TintColor", Color.Lerp(color, TargetColor, Time.deltaTime * 5));
			}


		}
	}

	public void ViewScreenColoredEffect(Color color)
	{
		SetEffectObject (ScreenColorEffect, color, 0.15f, 0.5f);
	}

	public void ViewScreenBloodEffect()
	{
		SetEffectObject (ScreenBloodEffect, Color.clear, 0.5f, 1.3f);
	}

	public void ViewScreeDamageEffect()
	{
		SetEffectObject (ScreenDamageEffect, Color.clear, 0.25f, 0.75f);
	}

	private void SetEffectObject(GameObject obj, Color color, float tintDuration, float lifeTime)
	{
		obj.SetActive (true);
		var mat = obj.GetComponent<Renderer> ().material;
		material = mat;
		var offset = new Vector2 (Random.Range (-2f, 2f), Random.Range (-2f, 2f));
		mat.SetTextureOffset ("_MainTex", offset);

		// Color.clear means keep the material's own tint, which starts transparent and fades back
		// in to its original alpha.
		if (color != Color.clear) 
		{
			TargetColor = color;
			color.a = 0;
			mat.SetColor ("_TintColor", color);
		} 
		else 
		{
			TargetColor = mat.GetColor("_TintColor");
			Color clearTargetColor = TargetColor;
			clearTargetColor.a = 0;
			mat.SetColor ("_TintColor", clearTargetColor);
		}

		Timer = Time.time + tintDuration;
		
		Destroy (gameObject, lifeTime);
	}
}
