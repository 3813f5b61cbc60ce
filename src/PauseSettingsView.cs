using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Typed reference kept by PauseView; it has no behaviour of its own.
/// </summary>
public class PauseSettingsView : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
