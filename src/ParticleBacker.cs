/*
 * Bakes each prefab in particlePrefab into one element of a ParticalSystemComponentData buffer, in
 * list order, on the authoring object's entity.
 */
using Unity.Entities;
using UnityEngine;

public class ParticleBacker:MonoBehaviour
{
     public GameObject[] particlePrefab;
     private class Baker : Baker<ParticleBacker>
     {
        public override void Bake(ParticleBacker authoring)
        {
            var entity = GetEntity(TransformUsageFlags.None);
            var buffer =AddBuffer<ParticalSystemComponentData>(entity);


            foreach(var item in authoring.particlePrefab)
            {
                
                // Dynamic keeps each prefab's transform components, so spawned particles can be
                // positioned.
                buffer.Add(new ParticalSystemComponentData
                {
                particlePrefab = GetEntity(item,TransformUsageFlags.Dynamic)

            });   

            }

        
        }
     }

}
