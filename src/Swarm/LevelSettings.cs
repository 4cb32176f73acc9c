using System;
using Unity.Entities;
using UnityEngine;

namespace Swarm
{
    /// <summary>
    /// Swarm settings authoring: a boid prefab and its BoidSettingData for each BoidType, in BoidType
    /// order, baked into the BoidSettingBufferElement singleton buffer.
    /// </summary>
    public class LevelSettings : MonoBehaviour
    {
        [Serializable]
        public struct BoidTypeSettings
        {
            public GameObject prefab;
            public BoidSettingData settings;
        }

        public BoidTypeSettings[] boids;

        class Baker : Baker<LevelSettings>
        {
            public override void Bake(LevelSettings authoring)
            {
                var buffer = AddBuffer<BoidSettingBufferElement>(GetEntity(TransformUsageFlags.None));
                foreach (var boid in authoring.boids)
                {
                    buffer.Add(new BoidSettingBufferElement
                    {
                        prefab = GetEntity(boid.prefab, TransformUsageFlags.Dynamic),
                        boidSettings = (BoidSettingComponent)boid.settings
                    });
                }
            }
        }
    }
}
