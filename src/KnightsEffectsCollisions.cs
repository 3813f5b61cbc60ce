/*
 * Copies this object's child colliders onto the bones with matching names under one or two
 * skeleton roots. For each root, it sorts the copies by their "Dmg" or "Block" tag into a new
 * BodyColliders set and gives that set to the root's BloodEffect. It then destroys this template
 * object.
 */
using UnityEngine;
using System.Collections.Generic;

public class KnightsEffectsCollisions : MonoBehaviour {

	public KnightsEffectsCollisions(){}

	public void SetKnightsCollisions(Transform root_one, Transform root_two)
	{
		if (root_one != null) {
			FindCollisionBone (root_one, "root_one");
		}

		if (root_two != null) {
			FindCollisionBone(root_two, "root_two");
		}

		// Runs only after both roots are handled, because the template children being copied are
		// destroyed with this object.
		DestroyObject (this.gameObject);
	}

	private void FindCollisionBone(Transform root, string addName = "")
	{
		var rootBones = root.gameObject.GetComponentsInChildren<Transform> ();

		BodyColliders bodyColliders = new BodyColliders ();
		bodyColliders.BlockColliders = new List<Transform>();
		bodyColliders.DmgColliders = new List<Transform>();

		foreach (Transform col in this.transform) 
		{
			foreach(Transform bone in rootBones)
			{
				if(col.gameObject.name == bone.gameObject.name)
				{
					var bone_Collider = Instantiate(col.gameObject, bone.position, bone.rotation) as GameObject;
					bone_Collider.transform.parent = bone;
					bone_Collider.name = bone_Collider.name + "_EffectCollider_" + addName;

					if(bone_Collider.tag == "Dmg")
					{
						bodyColliders.DmgColliders.Add(bone_Collider.transform);
					}
					else if(bone_Collider.tag == "Block")
					{
						bodyColliders.BlockColliders.Add(bone_Collider.transform);
					}
					// Stops at the first bone with the same name, so each template child is copied
					// at most once per root.
					break;
				}
			}
		}

		root.GetComponent<BloodEffect> ().bodyColliders = bodyColliders;
	} 
}
