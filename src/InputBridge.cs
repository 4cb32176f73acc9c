using Unity.Entities;
using UnityEngine;

public class InputBridge : MonoBehaviour
{
    private EntityManager entityManager;
    private Entity inputEntity;
    private Controls inputs;
    void Start()
    {
        inputs = new Controls();
        inputs.Enable();

        entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;


        inputEntity = entityManager.CreateEntity(typeof(PlayerInput));

        // Holding the button sets shoot to true on press and back to false on release, with no
        // per-frame polling.
        inputs.TempShoot.Shoot.started += _ => UpdateValue(true);
        inputs.TempShoot.Shoot.canceled += _ => UpdateValue(false);
    }

    void UpdateValue(bool val)
    {
        // The entity may already be gone when the world shuts down before this object.
        if (entityManager.Exists(inputEntity))
        {
            entityManager.SetComponentData(inputEntity, new PlayerInput { shoot = val });
        }
    }


    void OnDestroy()
    {
        // Disabled actions raise no callbacks, so nothing reaches this object once it is gone.
        inputs?.Disable();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
