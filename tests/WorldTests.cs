/*
 * Runs the live game through the Play harness and checks waves, swarms, combat, the station, the
 * asteroid field and the resource bank by reading entity components, scene objects and HUD text
 * after advancing frames or seconds. Two helpers set the scene: Swarm spawns a wave pointed at the
 * player's ship and runs one frame, and KillAllBoids marks every boid as killed by a player
 * bullet. Each test starts with Play.Game and then asserts on numbers the game produces.
 */
using System.Linq;
using Resources;
using Spaceshooter;
using Swarm;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Jobs 7, 8, 9, 11, 16 and 18: waves, swarms, combat, the station, the field and the bank.</summary>
public class WorldTests
{
    static BoidComponent[] Boids => Play.All<BoidComponent>();

    /// <summary>
    /// Turns the spawner so its forward axis points from the spawn position toward the ship, then
    /// runs one frame so the new boids exist before the caller queries them.
    /// </summary>
    static void Swarm(BoidType type, Vector3 position, uint count)
    {
        var spawner = new GameObject("TestSwarm").AddComponent<SwarmSpawner>();
        spawner.transform.rotation = Quaternion.LookRotation(Play.Get<SpacePlaneController>().transform.position - position);
        spawner.SpawnWave(type, position, 10, count);
        Play.Do("frames 1");
    }

    static void KillAllBoids()
    {
        // Tagging boids as enemies killed by a player bullet credits the kills to the player, so
        // kill counters and drops update as they would after real hits. The two frames give the
        // systems time to act on the tag.
        foreach (var boid in Play.Entities.CreateEntityQuery(typeof(BoidComponent)).ToEntityArray(Unity.Collections.Allocator.Temp))
            Play.Entities.AddComponentData(boid, new KillAbleData { KilledEntity = EntityTypes.Enemy, KilledBy = EntityTypes.PlayerBullet });
        Play.Do("frames 2");
    }

    [Fact]
    public void ScriptedWavesSpawnSwarmsShownOnTheHudAndEndAtTheirClearanceCount()
    {
        Play.Game();
        // No boids exist 4.5 seconds in, but ten exist 9.5 seconds in, so the first wave spawns
        // between those two points.
        Play.Seconds(4.5f);
        Assert.Equal(0, Play.Count<BoidComponent>());
        Play.Seconds(5);
        Assert.Equal(10, Play.Count<BoidComponent>());
        Assert.Equal(10u, Play.Single<BoidInfo>().currentBoidCount);
        // The HUD joins its lines with \r\n, so this comparison fails if only \n is used.
        Assert.Equal("Wave: 1\r\nTargets: 10\r\nKills: 0", Play.Obj("KillCountText").GetComponent<TMPro.TextMeshProUGUI>().text);

        KillAllBoids();
        Assert.Equal(0u, Play.Single<BoidInfo>().currentBoidCount);
        Assert.EndsWith("Kills: 10", Play.Obj("KillCountText").GetComponent<TMPro.TextMeshProUGUI>().text);
        // Four seconds after the wave is cleared, the counter has moved to wave 2. Two seconds
        // later, that wave has put six ANTITURRET boids in the field.
        Play.Seconds(4);
        Assert.Equal(2ul, Play.Single<GameStats>().Wave);
        Play.Seconds(2);
        Assert.Equal(6, Boids.Count(b => b.boidType == BoidType.ANTITURRET));
    }

    [Fact]
    public void BoidsFlyTowardsTheirTargetAndShootWithSound()
    {
        Play.Game();
        var player = Play.Get<SpacePlaneController>().transform;
        Swarm(BoidType.ANTIPLAYER, player.position + new Vector3(0, 0, 180), 5);
        Swarm(BoidType.ANTIBASE, new Vector3(0, 0, 300), 3);
        // Averages the distance from every boid of one type to a target point. The closing checks
        // below compare this average before and after two seconds.
        float Distance(BoidType type, Vector3 target) => Play.Entities.CreateEntityQuery(typeof(BoidComponent), typeof(LocalTransform))
            .ToEntityArray(Unity.Collections.Allocator.Temp).ToArray()
            .Where(e => Play.Entities.GetComponentData<BoidComponent>(e).boidType == type)
            .Average(e => math.distance(Play.Entities.GetComponentData<LocalTransform>(e).Position, target));
        var toPlayer = Distance(BoidType.ANTIPLAYER, player.position);
        var toStation = Distance(BoidType.ANTIBASE, Vector3.zero);
        Play.Seconds(2);
        // Both groups have to close in on their targets by more than 20 units in two seconds:
        // ANTIPLAYER boids on the ship and ANTIBASE boids on the origin.
        Assert.True(Distance(BoidType.ANTIPLAYER, player.position) < toPlayer - 20);
        Assert.True(Distance(BoidType.ANTIBASE, Vector3.zero) < toStation - 20);
        Assert.True(Play.All<BulletData>().Count(b => b.entityType == EntityTypes.EnemyBullet) > 0);
        Assert.Contains(Play.All<KillAfterTimeComponent>(), k => k.lifetime > 0);
    }

    [Fact]
    public void BoidsSteerAroundAnAsteroidOnTheirWay()
    {
        Play.Game();
        var player = (float3)Play.Get<SpacePlaneController>().transform.position;
        var asteroid = Play.Entities.CreateEntityQuery(typeof(AsteroidComponentData)).ToEntityArray(Unity.Collections.Allocator.Temp)[0];
        var rock = Play.Entities.GetComponentData<LocalTransform>(asteroid).Position;
        var radius = Play.Entities.GetComponentData<CollisionTagData>(asteroid).radius;
        // The spawn point lies 60 units past the asteroid on the side away from the ship, so the
        // asteroid sits between the boid and its target.
        Swarm(BoidType.ANTIPLAYER, rock + math.normalize(rock - player) * 60, 1);
        var boid = Play.Entities.CreateEntityQuery(typeof(BoidComponent)).GetSingletonEntity();
        float nearest = float.MaxValue, passed = 0;
        for (int frame = 0; frame < 300; frame++)
        {
            Play.Do("frames 1");
            var position = Play.Entities.GetComponentData<LocalTransform>(boid).Position;
            nearest = math.min(nearest, math.distance(position, rock));
            // Only the last frame's value counts. A positive dot product means the boid ended up
            // on the ship's side of the rock.
            passed = math.dot(position - rock, player - rock);
        }
        Assert.True(passed > 0);
        // Over all 300 frames the boid never came closer to the rock's centre than the rock's
        // collision radius.
        Assert.True(nearest > radius);
    }

    [Fact]
    public void BulletsKillBoidsWhoseDropsReachTheBankAndEnemiesHurtTheShip()
    {
        Play.Game();
        var player = Play.Get<SpacePlaneController>().transform;
        Swarm(BoidType.SLOW, player.position + new Vector3(0, 0, 120), 3);
        Play.Do("frames 1");
        var boid = Play.Entities.CreateEntityQuery(typeof(BoidComponent)).ToEntityArray(Unity.Collections.Allocator.Temp)[0];
        // Finds the boid's cell in the hash grid, then walks that cell's multimap entries until it
        // reaches the boid's own entry. The loop depends on the boid having been inserted.
        HashGrid.GridMap.TryGetFirstValue(HashGrid.Hash(Play.Entities.GetComponentData<HashGridEntity>(boid).Position), out var entry, out var it);
        while (entry.entity != boid)
            HashGrid.GridMap.TryGetNextValue(out entry, ref it);
        // A SLOW boid is registered in the grid with a collision radius of 8.
        Assert.Equal(8, entry.collisionTagData.radius);
        Play.Do("press Shoot");
        Play.Seconds(1.5f);
        Play.Do("release Shoot");
        var stats = Play.Single<GameStats>();
        Assert.True(stats.EnemyKills > 0);
        Assert.True(stats.BulletsHit > 0);
        // Each enemy kill adds 5 to Resources0. For example, 3 kills must show exactly 15.
        Assert.Equal(5.0 * stats.EnemyKills, Play.Single<ResourceBank>().Resources0);
        Assert.True(Play.Count<KillAfterTimeComponent>() > 0);
        KillAllBoids();
        Play.Seconds(3.5f);
        // Timed entities still exist after the shooting. After the kills and 3.5 more seconds,
        // none are left.
        Assert.Equal(0, Play.Count<KillAfterTimeComponent>());

        Swarm(BoidType.ANTIPLAYER, player.position + player.forward * 40, 1);
        Play.Seconds(1.5f);
        // The ship drops from 490 health to a bar value of 0.98, which requires the bar to divide
        // by 500. The ANTIPLAYER boid is gone afterward.
        Assert.Equal(490, Play.Get<PlayerBridge>().CurrentHealth);
        Assert.Equal(0.98f, Play.Obj("ShipHealthBar").GetComponent<HealthBar>().HealthAmmount, 3);
        Assert.DoesNotContain(Boids, b => b.boidType == BoidType.ANTIPLAYER);
    }

    [Fact]
    public void StationHealsAndItsDeathLeadsToTheGameOverScene()
    {
        Play.Game();
        var station = Play.Get<StationBridge>();
        Play.Damage(Play.SingleEntity<StationBridgeComponent>(), 100, EntityTypes.Ship);
        Play.Do("frames 1");
        // 100 damage leaves the station at 400, and the bar shows 0.8, which means a maximum of
        // 500.
        Assert.Equal(400, station.CurrentHealth);
        Assert.Equal(0.8f, Play.Obj("StationHealthBar").GetComponent<HealthBar>().HealthAmmount, 2);
        Play.Seconds(2);
        // Two seconds of healing must add at least 3 health.
        Assert.True(station.CurrentHealth >= 403);
        var before = station.CurrentHealth;
        for (int frame = 0; frame < 60; frame++)
        {
            var health = Play.Entities.GetComponentData<HealthComponentData>(Play.SingleEntity<StationBridgeComponent>());
            health.CurrentHealth -= 1;
            Play.Entities.SetComponentData(Play.SingleEntity<StationBridgeComponent>(), health);
            Play.Do("frames 1");
        }
        // The loop removes 60 health, one per frame. A net loss of at least 57 means healing gave
        // back at most 3 over those frames.
        Assert.True(before - station.CurrentHealth >= 57);

        Play.Damage(Play.SingleEntity<StationBridgeComponent>(), 1000, EntityTypes.Ship);
        Play.Seconds(4);
        // Four seconds after the lethal hit, the model has been removed and the explosion and
        // cinematic camera are live. Six seconds after that, the game-over scene is active.
        Assert.Null(Play.Obj("StationModel"));
        Assert.NotNull(Play.Obj("LargeExplosion(Clone)"));
        Assert.NotNull(Play.Obj("CineCam"));
        Play.Seconds(6);
        Assert.Equal("GameOverScene", SceneManager.GetActiveScene().name);

        Play.Game();
        // After moving the StationDeath object, every small explosion must appear within 7.5 units
        // of its new position, so the explosions are placed relative to that object.
        Play.Get<StationDeath>().transform.position = new Vector3(300, 0, 0);
        Play.Get<StationBridge>().SetHealth(0);
        Play.Seconds(1.5f);
        var explosions = EngineHost.LiveObjects.Where(o => o.name == "SmallExplosion(Clone)").ToArray();
        Assert.NotEmpty(explosions);
        Assert.All(explosions, e => Assert.True(Vector3.Distance(e.transform.position, new Vector3(300, 0, 0)) <= 7.5f));
    }

    [Fact]
    public void AsteroidFieldSpawnsOnceOnItsTorusWithCollidersAndMountingPoints()
    {
        Play.Game();
        var asteroids = Play.Entities.CreateEntityQuery(typeof(AsteroidComponentData)).ToEntityArray(Unity.Collections.Allocator.Temp).ToArray();
        Assert.Equal(24, asteroids.Length);
        foreach (var asteroid in asteroids)
        {
            var position = Play.Entities.GetComponentData<LocalTransform>(asteroid).Position;
            var ring = new Vector2(position.x, position.z).magnitude;
            // Each asteroid has to sit on a flat ring: between 390 and 510 units from the vertical
            // axis, and within 20 units above or below the plane.
            Assert.InRange(ring, 390, 510);
            Assert.InRange(position.y, -20, 20);
            Assert.Equal(EntityTypes.World, Play.Entities.GetComponentData<CollisionTagData>(asteroid).entityType);
            Assert.True(Play.Entities.HasComponent<MountingPointComponentData>(asteroid));
            Assert.True(Play.Entities.HasComponent<HashGridEntity>(asteroid));
        }
        Assert.True(Play.Single<AsteroidAreaComponentData>().DidSpawn);
        Play.Do("frames 30");
        // Thirty frames after the DidSpawn flag is set, there are still 24 asteroids, so the field
        // does not spawn again.
        Assert.Equal(24, Play.Count<AsteroidComponentData>());
    }

    [Fact]
    public void TheBankStartsEmptyAndPendingGainsAndCostsReachItOnce()
    {
        Play.Game();
        var bank = Play.Single<ResourceBank>();
        Assert.Equal(0, bank.Resources0 + bank.Resources1 + bank.Resources2);
        Play.Pending(ResourceType.Resources1, 7);
        Play.Pending(ResourceType.Resources1, -2);
        Play.Do("frames 1");
        // The pending +7 and −2 are applied together as +5. The check five frames later confirms
        // they were not applied a second time.
        Assert.Equal(5, Play.Single<ResourceBank>().Resources1);
        Play.Do("frames 5");
        Assert.Equal(5, Play.Single<ResourceBank>().Resources1);
    }
}
