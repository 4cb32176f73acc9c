using Unity.Entities;
using UnityEngine;

/// <summary>
/// Enables AsteroidSpawnSystem on the first Update rather than in Start.
/// </summary>
public class AsteroidSpawnHelper : MonoBehaviour
{



    private bool hasRun = false;
    // Start is called before the first frame update
    void Start()
    {
       // Reset on Start so the spawn system is enabled again after a scene reload.
       hasRun = false;//this is here in case the scenemanager needs to restart. 
    }

    // Update is called once per frame
    void Update()
    {
        // The enable step runs only once per Start.
        if (hasRun) { return; }

        var world = World.DefaultGameObjectInjectionWorld;

        var systemHandle = world.Unmanaged.GetExistingUnmanagedSystem<AsteroidSpawnSystem>();
        ref var system = ref world.Unmanaged.ResolveSystemStateRef(systemHandle);
        system.Enabled = true;

        hasRun = true;
    }
}
