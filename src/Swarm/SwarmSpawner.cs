using Unity.Entities;
using UnityEngine;

namespace Swarm
{
    /// <summary>
    /// Hands one swarm request from WaveManager to the simulation as a SwarmSpawnerComponent; the
    /// boids start facing along this spawner's forward axis.
    /// </summary>
    public class SwarmSpawner : MonoBehaviour
    {
        public void SpawnWave(BoidType boidType, Vector3 position, float radius, uint count)
        {
            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            var request = entityManager.CreateEntity(typeof(SwarmSpawnerComponent));
            entityManager.SetComponentData(request, new SwarmSpawnerComponent
            {
                boidType = boidType,
                spawnCenter = position,
                forwardDirection = transform.forward,
                spawnRadius = radius,
                unitCount = count
            });
        }
    }
}
