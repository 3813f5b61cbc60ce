/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class EnvironmentController : MonoBehaviour {

	void Start()
	{
	}
	
	void Update()
	{
	}
}
