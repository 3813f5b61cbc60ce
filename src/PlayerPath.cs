/*
 * Lets the mouse drag a trail's anchor: a press whose ray hits any collider selects it, moves the
 * trail object to the pointed spot on the Water layer and clears the trail, and holding the button
 * keeps moving it until release.
 */
using UnityEngine;

public class PlayerPath : MonoBehaviour
{
    public SplineTrailRenderer trailReference;
    private bool playerSelected = false;

    void Update ()
    {
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hit;

            Ray mouseRay = Camera.main.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f));

            if (Physics.Raycast(mouseRay, out hit))
            {
                playerSelected = true;
                MoveOnFloor();
                trailReference.Clear();
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            playerSelected = false;
        }

        if (Input.GetMouseButton(0) && playerSelected)
        {
            MoveOnFloor();
        }
    }

    void MoveOnFloor ()
    {
        RaycastHit hit;

        Ray mouseRay = Camera.main.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0f));

        // A ray that misses the Water layer leaves the trail object where it is.
        if (Physics.Raycast(mouseRay, out hit, float.MaxValue, int.MaxValue & (1 << LayerMask.NameToLayer("Water"))))
        {
            trailReference.transform.position = hit.point + new Vector3(0f, 0.02f, 0f);
        }
    }
}
