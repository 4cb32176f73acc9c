using Unity.Entities;
using Unity.Transforms;
using Unity.Mathematics;
using Unity.Entities.UniversalDelegates;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Transforms;
using Unity.Mathematics;
using Unity.Burst.Intrinsics;
using UnityEngine.Jobs;
using UnityEngine;
/*! @brief CollisionTagData
* * This serves as an Authoring component and Component data.
* * The Component Data is Used to Specify the Entity Type so it can be identified in collision. @see EntityTypes
* * and the Radius for the spherecastTesting @see PhysicsUtils.SphereCastIntersection()
* 
*/

/// <summary>
/// Entity type and radius read by the collision pass. The radius is the sphere size used both for
/// plain overlap and for the swept bullet test.
/// </summary>
[System.Serializable]
public struct CollisionTagData : IComponentData {
    public EntityTypes entityType;
    public float radius;
}
/// <summary>
/// Authoring side. The baker copies both fields unchanged into CollisionTagData on the baked
/// entity.
/// </summary>
public class CollisionTag : MonoBehaviour {
    public EntityTypes entityType;
    public float radius;
    public class CollisionTagBaker : Baker<CollisionTag> {
        public override void Bake(CollisionTag authoring) {
            CollisionTagData comp = new CollisionTagData() {
                entityType = authoring.entityType,
                radius = authoring.radius
            };
            AddComponent(comp);
        }
    }
}
