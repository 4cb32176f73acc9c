/*
 * Mirrors this GameObject's transform into an ECS entity every frame. Start gets the default
 * world's EntityManager and creates an entity holding CameraInfo, and Update then overwrites that
 * component with the current position, rotation and direction vectors.
 */
using Unity.Entities;
using UnityEngine;

public class CameraBridge : MonoBehaviour
{
    private EntityManager entityManager;

    private Entity cameraSingleton;
    // Start is called before the first frame update
    void Start()
    {
        entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

        if (!entityManager.HasComponent<CameraInfo>(cameraSingleton))
        {
            cameraSingleton = entityManager.CreateEntity(typeof(CameraInfo));
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Skips the write when the entity no longer exists, because SetComponentData on a missing
        // entity throws.
        if (!entityManager.Exists(cameraSingleton))
        {
            return;
        }
        
        entityManager.SetComponentData(cameraSingleton, new CameraInfo
        {
            transform = new()
            {
                Position = transform.position,
                Rotation = transform.rotation,
            },
            forward = transform.forward,
            up = transform.up,
            right = transform.right
            
        });
    }
}
