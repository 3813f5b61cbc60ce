/*
 * Walks the object along the trail's spline at speed units per second, shortening the trail to
 * what lies ahead and cross-fading to Walk or Idle depending on whether it moved this frame.
 */
using System.Linq;
using UnityEngine;

public class Player : MonoBehaviour
{
    public float speed;
    public SplineTrailRenderer trailReference;
    public Animation anim;

    private float distance;
    private Vector3 lastPosition;

    void Start ()
    {
        lastPosition = transform.position;
    }

    void Update ()
    {
        float splineLength = trailReference.spline.Length();
        // Distance stops 0.1 short of the spline's end.
        distance = Mathf.Clamp(distance + speed * Time.deltaTime, 0f, splineLength -0.1f);

        // With a spline length of 10 and distance 3, maxLength becomes 7.
        trailReference.maxLength = Mathf.Max(splineLength - distance,0f);

        Vector3 tangent = trailReference.spline.FindTangentFromDistance(distance);
        Vector3 position = trailReference.spline.FindPositionFromDistance(distance);

        if (tangent != Vector3.zero)
        {
            if (lastPosition == position)
            {
                anim.CrossFade("Idle");
            }
            else
            {
                anim.CrossFade("Walk");
            }

            transform.forward = tangent;
            transform.position = lastPosition = position;
        }
    }
}
