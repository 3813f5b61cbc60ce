/*
 * Places a camera on this object aimed at LookPoint; after one second, each frame sets the
 * StartAnimation trigger and eases the camera's position and rotation after the object.
 */
using UnityEngine;

public class PointsTestDestinationAndLook : MonoBehaviour {
		public Transform LookPoint;
		public Transform MyCamera;
		private float startTime;
		void Start () 
		{
			startTime = Time.time;
				MyCamera.position = transform.position ;
				MyCamera.LookAt (LookPoint.position);
		}
		
		// Update is called once per frame
		void Update () 
		{
		if ( Time.time > startTime+1){
		GetComponent<Animator>().SetTrigger("StartAnimation");
		MyCamera.position = Vector3.Lerp(MyCamera.position, transform.position, Time.deltaTime * 7);
				Quaternion target = Quaternion.LookRotation(LookPoint.position -MyCamera.position) ;
				MyCamera.rotation = Quaternion.Lerp(MyCamera.rotation, target, Time.deltaTime * 3);
		}
		}
	
}
