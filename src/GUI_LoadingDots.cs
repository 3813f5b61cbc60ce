/*
 * Loading dots: clears the text, then appends " ." every 0.4 seconds, DotsCount times, and starts
 * over; with 3 dots a cycle lasts 1.6 seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GUI_LoadingDots : MonoBehaviour {

	[SerializeField]
	private int DotsCount = 3 ;
	void Start()
	{
		StartCoroutine(PrintDots());
	}

	IEnumerator PrintDots()
	{
		Text textComp = GetComponent<Text>();
		textComp.text = string.Empty;
		yield return new WaitForSeconds(0.4f);
		int counter = DotsCount;
		while(counter > 0)
		{
			textComp.text += " ."; 
			counter--;
			yield return new WaitForSeconds(0.4f);
		}
		StartCoroutine(PrintDots());
	}
}
