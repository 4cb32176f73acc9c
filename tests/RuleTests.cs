/*
 * Checks the rules the game rests on: small behaviours, the singleton helpers, collision masks and
 * the tunnel check, damage and explosions, resource costs, procedural waves and shooter heat. Some
 * tests call helpers directly without starting the game, while others run Play.Game and step
 * frames. The private wave method is reached through reflection by its own name and parameter
 * types.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Collision;
using Resources;
using Spaceshooter;
using Swarm;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Xunit;

/// <summary>Job 20 and the rules the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void SmallBehavioursRotateDieShakeColourAimAndFindSingletons()
    {
        Play.Game();
        // StationModel turns about 10 degrees per second: after one second its up vector is 9 to
        // 11 degrees from where it started.
        var model = Play.Obj("StationModel").transform;
        var up = model.up;
        Play.Seconds(1);
        Assert.InRange(Vector3.Angle(up, model.up), 9, 11);

        var doomed = new GameObject("Doomed");
        // A delay of 0.5 s is 30 frames, so the object still exists at frame 20 and is destroyed
        // by frame 40.
        doomed.AddComponent<DieAfterTime>().DieAfterDelay(0.5f);
        Play.Do("frames 20");
        Assert.True(doomed != null);
        Play.Do("frames 20");
        Assert.True(doomed == null);

        var bar = Play.Obj("StationHealthBar").GetComponent<HealthBar>();
        var rest = bar.transform.localPosition;
        // Half health shakes the bar away from its rest position within 5 frames and colours it
        // halfway between red and green. By 25 frames the bar has settled back exactly.
        bar.UpdateHelth(0.5f);
        Play.Do("frames 5");
        Assert.NotEqual(rest, bar.transform.localPosition);
        Assert.Equal(Color.Lerp(Color.red, Color.green, 0.5f), bar.healthBar.material.GetColor("_BaseColor"));
        Play.Do("frames 20");
        Assert.Equal(rest, bar.transform.localPosition);

        // A shooter at the origin with speed 10 aims at a target at (0, 0, 10) moving at (5, 0,
        // 0). The meeting time t solves 25t² + 100 = 100t², so t = 10 / √75 ≈ 1.155. The expected
        // aim is the unit vector toward (5t, 0, 10), which is (0.5, 0, 0.866).
        var aim = Legacy.Interceptor.intercept(Vector3.zero, 10, new Vector3(0, 0, 10), new Vector3(5, 0, 0));
        var t = 10 / math.sqrt(75);
        Assert.True(Vector3.Distance(aim, new Vector3(5 * t, 0, 10).normalized) < 1e-4f);
        // A speed of 1 cannot catch a target moving away at 5, so there is no solution and the
        // result is the zero vector.
        Assert.Equal(Vector3.zero, Legacy.Interceptor.intercept(Vector3.zero, 1, new Vector3(0, 0, 10), new Vector3(0, 0, 5)));

        // TryFindSingleton succeeds while exactly one GameStats exists and fails once a second one
        // is made.
        Assert.True(ECSUtils.TryFindSingleton(Play.Entities, out GameStats _));
        Play.Entities.CreateEntity(typeof(GameStats));
        Assert.False(ECSUtils.TryFindSingleton(Play.Entities, out GameStats _));
        // GetOrCreateSingletonEntity returns false when it has to create the entity and true when
        // it finds one, and both calls yield the same entity.
        Assert.False(ECSUtils.GetOrCreateSingletonEntity<TurretSpawnerComponent>(Play.Entities, out var created));
        Assert.True(ECSUtils.GetOrCreateSingletonEntity<TurretSpawnerComponent>(Play.Entities, out var found));
        Assert.Equal(created, found);
        Assert.True(ECSUtils.TryFindSingletonBuffer(Play.Entities, out DynamicBuffer<TurretSettingsElement> turrets));
        Assert.Equal(2, turrets.Length);
        Assert.True(ECSUtils.Any<CollisionTagData>((tag, e, em) => tag.entityType == EntityTypes.World));
        Assert.False(ECSUtils.Any<CollisionTagData>((tag, e, em) => tag.entityType == EntityTypes.Building));
    }

    [Fact]
    public void CollisionMasksFollowTheEntityTypes()
    {
        // The job is built bare so that CanCollide and CheckTunnel can be called as plain methods,
        // without starting the game.
        var job = new CollisionSystem.CollisionJob();
        Assert.True(job.CanCollide(EntityTypes.PlayerBullet, EntityTypes.Enemy));
        Assert.True(job.CanCollide(EntityTypes.PlayerBullet, EntityTypes.World));
        Assert.False(job.CanCollide(EntityTypes.PlayerBullet, EntityTypes.Ship));
        Assert.True(job.CanCollide(EntityTypes.Enemy, EntityTypes.Explosion));
        Assert.True(job.CanCollide(EntityTypes.EnemyBullet, EntityTypes.Turret));
        Assert.False(job.CanCollide(EntityTypes.EnemyBullet, EntityTypes.Enemy));
        Assert.False(job.CanCollide(EntityTypes.Building, EntityTypes.Enemy));
        // World must collide with every value of EntityTypes, including World itself.
        Assert.All(System.Enum.GetValues<EntityTypes>(), type => Assert.True(job.CanCollide(EntityTypes.World, type)));

        var bullet = new BulletData { dir = new float3(0, 0, 1), _FrameDistTraveld = 5 };
        // The bullet heads along +z and has covered 5 units this frame. The check is false for a
        // point 4 ahead on its line and true for a point 20 ahead or one 5 units to the side.
        Assert.False(job.CheckTunnel(bullet, 1, float3.zero, new float3(0, 0, 4), 1, out _));
        Assert.True(job.CheckTunnel(bullet, 1, float3.zero, new float3(0, 0, 20), 1, out _));
        Assert.True(job.CheckTunnel(bullet, 1, float3.zero, new float3(5, 0, 4), 1, out _));
    }

    [Fact]
    public void DamageKillsAllButShipsAndAreaBulletsExplodeOnEnemies()
    {
        Play.Game();
        var em = Play.Entities;
        var turret = em.CreateEntity(typeof(HealthComponentData), typeof(LocalTransform));
        em.SetComponentData(turret, new HealthComponentData { CurrentHealth = 10 });
        // Health 10 minus 4 leaves 6, and the DamagedTag is removed so the hit counts once. A
        // further 6 destroys the turret and counts one TurretsLost.
        Play.Damage(turret, 4, EntityTypes.Turret);
        Play.Do("frames 1");
        Assert.Equal(6, em.GetComponentData<HealthComponentData>(turret).CurrentHealth);
        Assert.False(em.HasComponent<DamagedTag>(turret));
        Play.Damage(turret, 6, EntityTypes.Turret);
        Play.Do("frames 1");
        Assert.False(em.Exists(turret));
        Assert.Equal(1ul, Play.Single<GameStats>().TurretsLost);

        var ship = Play.SingleEntity<PlayerBridgeComponent>();
        // Even 1000 damage leaves the ship's entity in place; the ship dies and respawns instead.
        Play.Damage(ship, 1000, EntityTypes.Ship);
        Play.Do("frames 1");
        Assert.True(em.Exists(ship));

        var spawner = new GameObject("TestSwarm").AddComponent<SwarmSpawner>();
        // These arguments spawn exactly one slow boid, since the singleton query below must
        // succeed.
        spawner.SpawnWave(BoidType.SLOW, new Vector3(0, 200, 0), 10, 1);
        Play.Do("frames 1");
        var boid = em.CreateEntityQuery(typeof(BoidComponent)).GetSingletonEntity();
        var target = em.GetComponentData<LocalTransform>(boid).Position;
        var ecb = new EntityCommandBuffer(Allocator.Temp);
        // Entry 2 of the spawn buffer is fired 20 units behind the boid, moving +z toward it. The
        // peak count of Explosion bullets over 30 frames must be above zero, with one kill and no
        // explosions left at the end.
        var areaBullet = em.GetBuffer<BulletSpawnData>(Play.SingleEntity<BulletSpawnData>())[2];
        BulletSpawner.Spawn(ecb, areaBullet, target + new float3(0, 0, -20), quaternion.identity, new float3(0, 0, 1), Play.Single<GameStats>(), Play.SingleEntity<GameStats>());
        ecb.Playback(em);
        int explosions = 0;
        for (int frame = 0; frame < 30; frame++)
        {
            Play.Do("frames 1");
            explosions = System.Math.Max(explosions, Play.All<BulletData>().Count(b => b.entityType == EntityTypes.Explosion));
        }
        Assert.True(explosions > 0);
        Assert.Equal(1ul, Play.Single<GameStats>().EnemyKills);
        Assert.Equal(0, Play.All<BulletData>().Count(b => b.entityType == EntityTypes.Explosion));
    }

    [Fact]
    public void CostsAreCheckedAgainstTheBankAndCharged()
    {
        var bank = new ResourceBank { Resources0 = 10, Resources1 = 5 };
        double[] enough = { 0, 10, 5, 0 };
        double[] tooMuch = { 0, 10, 6, 0 };
        double[] tooShort = { 0, 1, 1 };
        // Costs are indexed arrays. Against a bank of 10 and 5, the amounts 10 and 5 pass, so
        // equality is enough. Raising the second amount to 6 fails, and so does an array of only
        // three entries.
        Assert.True(ResourceManagerUtils.CheckCost(ref bank, ref enough));
        Assert.False(ResourceManagerUtils.CheckCost(ref bank, ref tooMuch));
        Assert.False(ResourceManagerUtils.CheckCost(ref bank, ref tooShort));
        var blob = Resource.GetAsBlob(new[] { new Resource { type = ResourceType.Resources0, ammount = 10 }, new Resource { type = ResourceType.VOID, ammount = 1 } });
        // The blob cost is refused even though its Resources0 amount of 10 is covered, which shows
        // the VOID entry alone blocks it.
        Assert.False(ResourceManagerUtils.CheckCost(ref bank, ref blob.Value.resources));
        Assert.Equal(0, ResourceManagerUtils.GetResourceOfType(ref bank, ResourceType.Resources2));

        Play.Game();
        var ecb = new EntityCommandBuffer(Allocator.Temp);
        // GenerateCost queues the cost as a pending transaction without checking the balance, so
        // one frame later the bank is at -10.
        ResourceManagerUtils.GenerateCost(ref ecb, Play.SingleEntity<PendingTransactionsHolderTag>(), ref blob.Value.resources);
        ecb.Playback(Play.Entities);
        Play.Do("frames 1");
        Assert.Equal(-10, Play.Single<ResourceBank>().Resources0);
    }

    [Fact]
    public void ProceduralWavesSplitUnitsByWeightAndClampTheirClearance()
    {
        Play.Game();
        var manager = Play.Get<WaveManager>();
        var procedural = typeof(WaveManager).GetMethod("ProcedualWave", BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(float[]), typeof(uint), typeof(float) });
        WaveData Wave(float[] weights, uint units) => (WaveData)procedural.Invoke(manager, new object[] { weights, units, 0f });

        // Weights 3 and 1 split 100 units into 75 STANDARD and 25 ANTIPLAYER.
        var wave = Wave(new float[] { 3, 0, 0, 1, 0, 0 }, 100);
        Assert.Equal(10, wave.WaveClearnaceBoidCount);
        Assert.Equal(75u, wave.SwarmsToSpawn.Single(s => s.boidType == BoidType.STANDARD).count);
        Assert.Equal(25u, wave.SwarmsToSpawn.Single(s => s.boidType == BoidType.ANTIPLAYER).count);
        // The clearance counts fit a tenth of the units clamped to the range 5 to 100: 100 gives
        // 10, 10 gives 1 raised to 5, and 5000 gives 500 cut to 100. A weight array of one entry
        // gives no swarms.
        Assert.Equal(5, Wave(new float[] { 1, 0, 0, 0, 0, 0 }, 10).WaveClearnaceBoidCount);
        Assert.Equal(100, Wave(new float[] { 1, 0, 0, 0, 0, 0 }, 5000).WaveClearnaceBoidCount);
        Assert.Null(Wave(new float[] { 1 }, 10).SwarmsToSpawn);
    }

    [Fact]
    public void HeatRisesWhileFiringOverheatsLocksAndCoolsWhenIdle()
    {
        Play.Game();
        var shooter = Play.Get<ShooterBehaviour>();
        var overheats = new List<bool>();
        var heats = new List<float>();
        // The listeners record every overheat flag and heat value the shooter raises, in order.
        shooter.OnOverheat.AddListener(overheats.Add);
        shooter.OnHeatChange.AddListener(heats.Add);
        shooter.TryingToShoot = true;
        Play.Seconds(1);
        // After one second of firing, heat must be positive and never have dropped.
        Assert.True(heats.Last() > 0 && heats.SequenceEqual(heats.OrderBy(h => h)));
        // Starting just below full heat, seven frames of firing raise a single overheat event. The
        // gun is still locked 3.5 s later, and within one more second a false event marks the
        // unlock.
        shooter.SetHeat(0.999f);
        Play.Do("frames 7");
        Assert.Equal(new[] { true }, overheats);
        Play.Seconds(3.5f);
        Assert.True(shooter._isReloading);
        Play.Seconds(1);
        Assert.Equal(new[] { true, false }, overheats);

        shooter.TryingToShoot = false;
        // Idle cooling from 0.5 reaches about 0.1 after one second, roughly 0.4 per second. At
        // that rate another 0.5 s would reach -0.1, so the exact 0 shows the heat stops at zero.
        shooter.SetHeat(0.5f);
        Play.Seconds(1);
        Assert.InRange(heats.Last(), 0.05f, 0.15f);
        Play.Seconds(0.5f);
        Assert.Equal(0, heats.Last());
        Assert.False(shooter._isReloading);
    }
}
