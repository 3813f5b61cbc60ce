using UnityEngine;

/// <summary>
/// Writes the persistent data path to the log at startup.
/// </summary>
public class ApplicationdataPass : MonoBehaviour {

	// Use this for initialization
	void Start () {
	print(GlobalDataKeeper.GetPersistentDataPath());
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
}
