using UnityEngine;

/// <summary>
/// Sits on a knight's root; KnightsEffectsCollisions hands it the damage and block colliders put on the bones.
/// </summary>
public class BloodEffect : MonoBehaviour
{
    public BodyColliders bodyColliders;
}
