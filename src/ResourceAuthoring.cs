/*
 * On Awake, requests the ResourceBank singleton entity from ECSUtils in the default world.
 */
using UnityEngine;
using Unity.Entities;

public class ResourceAuthoring : MonoBehaviour
{

    private void Awake()
    {
        ECSUtils.GetOrCreateSingletonEntity<Resources.ResourceBank>(World.DefaultGameObjectInjectionWorld.EntityManager, out Entity singleton);

    }

}
