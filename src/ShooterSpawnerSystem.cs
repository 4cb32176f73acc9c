/*
 * Turns each shooter spawner's pending bullet count into player bullets. It needs a
 * BulletSpawnData buffer singleton, whose first element is the template, and a GameStats
 * singleton; if either is absent it returns. Every pending bullet gets a randomly tilted copy of
 * the spawner direction and is queued through BulletSpawner into one command buffer. The spawner's
 * pending count is then reset, and the buffer is played back once the loop ends.
 */
using Unity.Collections;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Transforms;

/// <summary>
/// Spawns the pending bullets of all shooter spawners
/// </summary>
public partial struct ShooterSpawnerSystem : ISystem
{
    void OnUpdate(ref SystemState state)
    {
        if (!SystemAPI.TryGetSingletonBuffer(out DynamicBuffer<BulletSpawnData> spawnPrefab))
        {
            return;
        }
        if (!SystemAPI.TryGetSingleton(out GameStats gameStat) || !SystemAPI.TryGetSingletonEntity<GameStats>(out Entity gameStatEntity))
        {
            return;
        }

        EntityCommandBuffer ecb = new EntityCommandBuffer(Allocator.Temp);
        // The seed comes from elapsed time, so at 2.5 s the index is 25000 and each frame gets its
        // own stream.
        var rand = Random.CreateFromIndex((uint)(state.World.Time.ElapsedTime * 10_000));
        // go through all shooter spawners
        foreach (var (shooterSpawnerData, spawnerEntity) in
                 SystemAPI.Query<RefRW<ShooterSpawnerData>>()
                 .WithEntityAccess())
        {
            var ss = shooterSpawnerData.ValueRO;
            if (ss.bulletsPending == 0)
                continue;
            var spawnerPos = ss.position;
            var spawnerDir = ss.direction;
            var flightSpeed = ss.speed;
            for (uint i = 0; i < ss.bulletsPending; i++)
            {
                var rndDir = RandomizedDirection(spawnerDir, ss.inacuracy, rand);

                // Unity.Mathematics.Random is a struct passed by value, so RandomizedDirection
                // leaves rand unchanged; this call advances rand so the next bullet draws new
                // numbers.
                rand.NextInt();
                var spawnSettings = spawnPrefab[0];
                spawnSettings.flightSpeed = flightSpeed;
                spawnSettings.entityType = EntityTypes.PlayerBullet;
                // Bullet i sits i spacings out along its own direction, so with disBetweenShots 2
                // the third bullet starts 4 units ahead. It faces the unrandomized spawner
                // direction but flies along rndDir.
                BulletSpawner.Spawn(ecb, spawnSettings,
                    spawnerPos + rndDir * ss.disBetweenShots * i,
                    quaternion.LookRotationSafe(ss.direction, new float3(0, 1, 0)),
                    rndDir, gameStat, gameStatEntity);
            }
            // The count is zeroed on the live component and also queued in the command buffer, so
            // playback also stores zero.
            shooterSpawnerData.ValueRW.bulletsPending = 0;
            ecb.SetComponent(spawnerEntity, shooterSpawnerData.ValueRW);
        }
        // Entity creation is deferred to here because structural changes are not allowed while the
        // query is being iterated.
        ecb.Playback(state.EntityManager);
        ecb.Dispose();
    }

    /// <summary>
    /// Rangdomize direction, where maximum inaccuracy is max angle of random angle from forward axis
    /// </summary>
    float3 RandomizedDirection(float3 forward, float maxInaccuracy, Random rng)
    {
        var max_a = rng.NextFloat() * maxInaccuracy;
        // A random axis is scaled by a random angle of up to maxInaccuracy degrees, which is
        // converted to radians. For example, an inaccuracy of 10 tilts forward by at most about 10
        // degrees per axis.
        var delta_rot = quaternion.Euler(rng.NextFloat3Direction() * max_a * math.PI / 180f);
        return math.rotate(delta_rot, forward);
    }
}
