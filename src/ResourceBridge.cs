/*
 * Gives MonoBehaviour code static access to the ResourceBank singleton, caching its entity in
 * bankSingelton. Start gets or creates the bank and resets it; GetResourceBank refreshes the cache
 * through HasResourceBank before reading.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;


public class ResourceBridge : MonoBehaviour
{
    static Entity bankSingelton;



    private void Start()
    {
        CreateResourceBank();
        var ent = World.DefaultGameObjectInjectionWorld.EntityManager;
        // Overwrites the bank's contents with default values.
        ent.SetComponentData(bankSingelton, new Resources.ResourceBank());
    }

    #region Resource Bank
    public static Resources.ResourceBank GetResourceBank()
    {
        var ent = World.DefaultGameObjectInjectionWorld.EntityManager;
        if (HasResourceBank() == false)
        {
            // No singleton found: callers get a default bank.
            return new Resources.ResourceBank();
        }
        return ent.GetComponentData<Resources.ResourceBank>(bankSingelton);
    }

 
    public static bool HasResourceBank()
    {
        bool FoundSingleton = ECSUtils.TryFindSingleton(World.DefaultGameObjectInjectionWorld.EntityManager, out Resources.ResourceBank singleton, out Entity Singleton);
        if (FoundSingleton)
        {
            // Refreshing the cache keeps later reads on the current entity.
            bankSingelton = Singleton;
        }
        return FoundSingleton;
    }

    public static bool CreateResourceBank()
    {
        return ECSUtils.GetOrCreateSingletonEntity<Resources.ResourceBank>(World.DefaultGameObjectInjectionWorld.EntityManager, out bankSingelton);
    }
    #endregion
}
