/*
 * Spins the target, or this object when no target is set, around its local Y axis while the
 * primary mouse button is held, following horizontal drag.
 */
using UnityEngine;

public class CharacterSpin : MonoBehaviour
{
    public Transform target;

    public float speed = 1f;

    private Transform mTrans;

    private Vector3 lastpos;

    private void Start ()
    {
        mTrans = transform;
    }

    private void Update ()
    {
        if (Input.GetMouseButtonDown(0)) {
            lastpos = Input.mousePosition;
        }

        if (Input.GetMouseButton(0))
        {
            // Delta since the previous frame. For example, dragging 20 px right at speed 1 turns
            // by -10 degrees, applied on top of the current rotation.
            Vector3 delta = Input.mousePosition - lastpos;

            if (target != null)
            {
                target.localRotation = Quaternion.Euler(0, -0.5f * delta.x * speed, 0) * target.localRotation;
            }
            else
            {
                mTrans.localRotation = Quaternion.Euler(0, -0.5f * delta.x * speed, 0) * mTrans.localRotation;
            }

            lastpos = Input.mousePosition;
        }
    }
}
