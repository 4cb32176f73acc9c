/*
 * Draws an editor wire sphere of radius Size at the object's position plus an unrotated
 * world-space offset.
 */
using UnityEngine;

public class CollidableData : MonoBehaviour
{
    [Header("Collider Settings")]
    public Vector3 PositionOffset = new Vector3(0, 0, 0);
    public float Size = 1;
    [Header("Gizmo Settings")]
    public Color GizmoColor = Color.green;

    void OnDrawGizmos()
    {
        Gizmos.color = GizmoColor;

        Gizmos.DrawWireSphere(PositionOffset + transform.position, Size);
    }
}
