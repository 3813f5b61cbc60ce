/*
 * Tints this object's material between two colors by life clamped to 0..1, so 0.5 gives their
 * midpoint.
 */
using UnityEngine;

public class BodyBlood : MonoBehaviour {

	public Color LowBloodColor;
	public Color MaxBloodColor;

	public void SetBlood(float life)
	{
		var mat = GetComponent<Renderer> ().material;
		var color = Color.Lerp (LowBloodColor, MaxBloodColor, Mathf.Clamp (life, 0, 1));
		mat.SetColor ("_TintColor", color);
	}
}
