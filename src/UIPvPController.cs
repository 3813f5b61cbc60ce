/*
 * Publishes the last awakened instance through a static field; Init does nothing.
 */
using UnityEngine;

public class UIPvPController : MonoBehaviour 
{    
    public static UIPvPController runtime;


	public void Awake () 
    {
        runtime = this;
	}	

    public void Init()
    {

    }
}
