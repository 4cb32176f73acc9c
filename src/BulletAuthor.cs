using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;


/// <summary>
/// Convertion between Mono and entity
/// </summary>
public class BulletAuthor : MonoBehaviour
{
    /// <summary>
    /// Each entry becomes one BulletSpawnData element on the baked entity.
    /// </summary>
    [SerializeField] public BulletTypeData[] bullet;

    /// <summary>
    /// Class purly for baking purposes
    /// </summary>
    private class Baker : Baker<BulletAuthor>
    {
        public override void Bake(BulletAuthor authoring)
        {
            // This entity only holds the spawn buffer, so it needs no transform.
            var bulletSpawnDataEntity = GetEntity(TransformUsageFlags.None);
            var dynBuffer = AddBuffer<BulletSpawnData>(bulletSpawnDataEntity);

            //Goes throug all availible bullets and makes an entity for them 
            foreach (BulletTypeData ammo in authoring.bullet)
            {
                // The prefab is baked Dynamic so instances carry a LocalTransform that Spawn can
                // later set.
                dynBuffer.Add(new BulletSpawnData
                {
                    prefab = GetEntity(ammo.bulletPrefab, TransformUsageFlags.Dynamic),

                    flightSpeed = ammo.bulletSpeed,

                    lifeTime = ammo.bulletLifeTime,

                    bulletDamage = ammo.bulletDamage,
                    entityType = ammo.entityType,


                    bulletDamageArea = ammo.bulletDamageArea


                });

            }
        }
    }
}




/// <summary>
/// These overloads take the same inputs, but the parallel one also takes a sort key and sets a
/// smaller collision radius.
/// </summary>
public static class BulletSpawner
{
    /// <summary>
    /// Makes entity from preafb and change its count 
    /// </summary>
    /// <param name="ecb">Gets called from another job </param>
    /// <param name="spawnData">Data for the Entity</param>
    /// <param name="position">Where to spawn entity</param>
    /// <param name="rotation">Rotation of the</param>
    /// <param name="direction">Direction Bullet should flay in</param>
    /// <param name="stats">Owner their stats on BPM</param>
    /// <param name="gameStatsHolder">Game stats gets stored on entity for access</param>
  public static Entity Spawn(EntityCommandBuffer ecb, BulletSpawnData spawnData, float3 position, quaternion rotation, float3 direction, GameStats stats, Entity gameStatsHolder)
    {
        // Only Bullet and PlayerBullet count toward BulletsFired. Other types spawn without
        // touching stats.
        if (spawnData.entityType == EntityTypes.Bullet || spawnData.entityType == EntityTypes.PlayerBullet)
        {
            // stats is a by-value copy, so the value written is the passed count plus one: 10 is
            // written as 11 at playback.
            stats.BulletsFired++;
            ecb.SetComponent(gameStatsHolder, stats);
        }

        var bullet = ecb.Instantiate(spawnData.prefab);
        ecb.SetComponent(bullet, LocalTransform.FromPositionRotation(position, rotation));
        ecb.AddComponent(bullet, new BulletData
        {
            dir = direction,

            flightSpeed = spawnData.flightSpeed,

            lifeTime = spawnData.lifeTime,

            bulletDamage = spawnData.bulletDamage,
            bulletDamageArea = spawnData.bulletDamageArea,

            entityType = spawnData.entityType,

            previousPos = position,
            _FrameDistTraveld = 0f
        });


        // This overload uses radius 2; the hash grid entry holds the same tag.
        var collisionTag = new CollisionTagData { entityType = spawnData.entityType, radius = 2f };
        ecb.AddComponent(bullet, collisionTag);
        ecb.AddComponent(bullet, new HashGridEntity { entityType = spawnData.entityType, Position = position, collisionTagData = collisionTag });

        // The entity is deferred and only valid as a target within this same command buffer until
        // playback.
        return bullet;
    }


    /// <summary>
    /// Makes entity from preafb and change its count 
    /// </summary>
    /// <param name="ecb">Pararell job</param>
    /// <param name="index">Index to parrarllize</param>
    /// <param name="spawnData">Data for the Entity</param>
    /// <param name="position">Where to spawn entity</param>
    /// <param name="rotation">Rotation of the</param>
    /// <param name="direction">Direction Bullet should flay in</param>
    /// <param name="stats">Owner their stats on BPM</param>
    /// <param name="gameStatsHolder">Game stats gets stored on entity for access</param>
    public static Entity Spawn(EntityCommandBuffer.ParallelWriter ecb,int index, BulletSpawnData spawnData, float3 position, quaternion rotation, float3 direction,GameStats stats,Entity gameStatsHolder)
    {
        // This uses the same counting rule as the single-threaded overload.
        if(spawnData.entityType==EntityTypes.Bullet|| spawnData.entityType == EntityTypes.PlayerBullet)
        {
            stats.BulletsFired++;
            ecb.SetComponent(index,gameStatsHolder, stats);
        }
        // index is the sort key, so commands from different threads play back in a fixed order.
        var bullet = ecb.Instantiate(index,spawnData.prefab);
        ecb.SetComponent(index,bullet, LocalTransform.FromPositionRotation(position, rotation));
        ecb.AddComponent(index,bullet, new BulletData
        {
            dir = direction,

            flightSpeed = spawnData.flightSpeed,

            lifeTime= spawnData.lifeTime,

            bulletDamage = spawnData.bulletDamage,
            bulletDamageArea = spawnData.bulletDamageArea,

            entityType = spawnData.entityType,

            previousPos = position,
            _FrameDistTraveld = 0f
         }) ;
        // The tag is built once so the bullet and its hash grid entry hold the same radius of 1.
        var collisionTag = new CollisionTagData { entityType = spawnData.entityType, radius = 1f };
        ecb.AddComponent(index, bullet,collisionTag);

        ecb.AddComponent(index, bullet, new HashGridEntity { entityType = spawnData.entityType, Position = position,collisionTagData= collisionTag});

        return bullet;
    }
}
