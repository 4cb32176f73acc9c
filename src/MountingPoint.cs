using UnityEngine;

/// <summary>
/// Marks the child of an asteroid prefab where a building is mounted; AsteroidAuthor's baker reads
/// its local position, rotation and scale.
/// </summary>
public class MountingPoint : MonoBehaviour
{
}
