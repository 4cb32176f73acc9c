/*
 * Bakes the configured building list into a dynamic buffer on one entity. Each entry holds the
 * building prefab converted to an entity, its cost as a blob, and its building type and class
 * type. BuildingSpawnerSystem later reads this buffer as a singleton and picks an entry by
 * building type.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Serialization;
using Resources;

public class BuildingAuthor : MonoBehaviour
{
    [SerializeField] public BuildingSettings[] buildings;

    class Baker : Baker<BuildingAuthor>
    {
        public override void Bake(BuildingAuthor authoring)
        {
            var entity = GetEntity(TransformUsageFlags.None);
            // The buffer is added before the null check, so an empty buffer still exists when no
            // buildings are configured.
            var prefabEntitiesList = AddBuffer<BuildingPrefabComponentData>(entity);
            if (authoring.buildings == null)
                return;
            // Order matters: the spawner reads entry BuildingType - 1, so the first entry must
            // match type 1, the second type 2, and so on.
            foreach (var prefabEntity in authoring.buildings)
            {
                // Dynamic usage gives the prefab a LocalTransform, which the spawner overwrites
                // with SetComponent when it places the building.
                var entity1 = GetEntity(prefabEntity.BuildingPrefab, TransformUsageFlags.Dynamic);
                prefabEntitiesList.Add(new BuildingPrefabComponentData
                    {
                        Prefab = entity1,
                        costs = Resource.GetAsBlob(prefabEntity.costs),
                        buildingType = prefabEntity.buildingOptionInfo.buildingType,
                        classType = prefabEntity.buildingOptionInfo.buildingClassType
                        
                    }
                );
            }
        }
    }
}
