/*
 * Holds one list of transforms for damage colliders and one for block colliders.
 */
using System.Collections.Generic;
using UnityEngine;

public class BodyColliders
{
    public List<Transform> DmgColliders;

    public List<Transform> BlockColliders;
}
