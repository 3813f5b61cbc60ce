/*
 * Breaks a fence apart when a collider belonging to a Fighter enters the trigger or Home is
 * pressed: every fence rigidbody gets an impulse from the force point, and the break sound plays.
 */
using UnityEngine;

public class EnvironmentObject_FenceTrigger : MonoBehaviour {
    
    [SerializeField]
    private Rigidbody[] m_FencesRigidbodys;

    [SerializeField]
    private Transform m_forcePoint;

    [SerializeField]
    private Vector2 m_MinMaxHitForce = new Vector2(2, 4); 
    
	void Update()
	{
	    if(Input.GetKeyDown(KeyCode.Home))
            CrashFence();
	}

	void OnTriggerEnter(Collider other) {
	    var fighters = other.transform.gameObject.GetComponentsInParent(typeof(Fighter));
	    if (fighters.Length > 0)
	    {
	        CrashFence();
            // Removing this component means contact can break the fence only once.
            Destroy(this);
	    }
	}

    private void CrashFence()
    {
        foreach (Rigidbody fenceBody in m_FencesRigidbodys)
        {
            fenceBody.isKinematic = false; // включаем физику для живых объектов
            fenceBody.AddExplosionForce(Random.Range(m_MinMaxHitForce.x, m_MinMaxHitForce.y),
                m_forcePoint.position, 10, 0, ForceMode.Impulse);
        }
        AudioControllerWrapper.runtime.PlaySound("FenceWrecked");
    }
}
