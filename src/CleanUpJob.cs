/*
 * Turns each entity that has KillAbleData into death effects and then destroys it, all through a
 * command buffer, so nothing changes until playback. Resource carriers killed by a player bullet
 * push their drops onto a buffer on resourceBufferHolder. Particles and audio are requested by
 * fixed indices into particlePrefab and AudioClips. Turret, enemy and building deaths adjust a
 * GameStats copy held in the job, which is queued onto killCountBridgeEntity for every entity.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

public partial struct CleanUpJob : IJobEntity
{
    public EntityCommandBuffer ecBuffer;
    public Entity resourceBufferHolder;

    [ReadOnly] public ComponentLookup<BulletData> bulletData;
    [ReadOnly] public ComponentLookup<ResourceDropData> resourceComponentLookup;

    public DynamicBuffer<ParticalSystemComponentData> particlePrefab;
    [ReadOnly] public DynamicBuffer<AudioAuthoring.AudioClipElement> AudioClips;

    public EntityManager entityManager;

    public GameStats killCountBridgeComponent;
    public Entity killCountBridgeEntity;
    
    void Execute(in Entity entity, in LocalTransform transform,
        KillAbleData killAbleData)
    {
        LocalTransform transform1 = transform;

        // Resource carriers always get the explosion effects on death, but hand over their drops
        // only when a player bullet made the kill.
        if (resourceComponentLookup.HasComponent(entity))
        {
            if (killAbleData.KilledBy == EntityTypes.PlayerBullet)
            {
                ResourceDropData drop = resourceComponentLookup[entity];
                // The drop list is a blob array, read in place by reference.
                ref var resources = ref drop.drops.Value.resources;
                for (int i = 0; i < resources.Length; i++)
                {
                    ecBuffer.AppendToBuffer(resourceBufferHolder, new Resources.ResourceData()
                    {
                        type = resources[i].type, ammount = resources[i].ammount
                    });
                }
            }
            
            SpawnParticleOnDeath(transform1, 0, 3f);
            DOTSAudioManager.PlayAudio(AudioClips[6], DOTSAudioManager.AudioTypes.Explode, transform.Position, ecBuffer);
        }
         
        if (killAbleData.KilledEntity == EntityTypes.Bullet || killAbleData.KilledEntity == EntityTypes.PlayerBullet)
        {
            SpawnParticleOnDeath(transform1, 1, 1f);

        }

        if (killAbleData.KilledEntity == EntityTypes.Turret)
        {
            SpawnParticleOnDeath(transform1, 2, 1f);
            DOTSAudioManager.PlayAudio(AudioClips[7], DOTSAudioManager.AudioTypes.TurretDeath, transform.Position, ecBuffer);
            
            killCountBridgeComponent.TurretsLost += 1;
            killCountBridgeComponent.TurretsAlive -= 1;
        }

        if (killAbleData.KilledEntity == EntityTypes.Explosion)
        {
            // Explosion entities must carry BulletData, since the lookup is indexed directly. The
            // particle scale is half the damage area, so an area of 6 gives scale 3.
            BulletData bulletDatafo = bulletData[entity];
            
            var newTransform = transform1;
            newTransform.Scale = bulletDatafo.bulletDamageArea / 2f;
            
            SpawnParticleOnDeath(newTransform, 0, 1f);
        }

        if (killAbleData.KilledEntity == EntityTypes.Enemy)
        {
            killCountBridgeComponent.EnemyKills += 1;
        }
        
        if (killAbleData.KilledEntity == EntityTypes.Building)
        {
            killCountBridgeComponent.BuildingsLost += 1;
        }
        
        // Totals are queued for each killed entity, so on playback the last queued copy sets the
        // stats.
        ecBuffer.SetComponent(killCountBridgeEntity, killCountBridgeComponent);
        ecBuffer.DestroyEntity(entity);
    }


    /// <summary>
    /// Each request becomes a new entity whose ParticleSpawnComponentData holds the prefab at index
    /// particle, which must exist in particlePrefab.
    /// </summary>
    public void SpawnParticleOnDeath(LocalTransform transform, int particle, float lifetime)
    {
        var tempEntity = ecBuffer.CreateEntity();
        ecBuffer.AddComponent(tempEntity, new ParticleSpawnComponentData()
        {
            prefab = particlePrefab[particle].particlePrefab,
            transform = transform,
            lifeTime = lifetime,
        });
    }
}
