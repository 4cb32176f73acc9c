/*
 * Runs enemy waves from a MonoBehaviour. After five seconds it plays each scripted WaveData in
 * order, then builds procedural waves for as long as the object stays active in the hierarchy.
 * Each procedural wave chooses a type from player health, station health and the GameStats turret
 * count, and is sized from an enemy count that grows each wave. SpawnWave spawns a wave's swarms
 * one after another, then waits until the BoidInfo count kept by InfoSystem drops to the wave's
 * clearance count, then waits out the down time. Awake resolves the singleton entities that the
 * coroutine reads.
 */
using System.Collections;
using System.Collections.Generic;
using Swarm;
using Unity.Entities;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;


public class WaveManager : MonoBehaviour
{
    [Header("Scripted Waves")]
    public List<WaveData> ScriptedWaves = new List<WaveData>();

    [Space(20)]
    [Header("Procedural Infinte Waves")]

    public uint BeginningEnemyCount = 750;
    /// <summary>
    /// EnemyCountVelocity is added to this after every procedural wave, so the step between waves
    /// keeps rising.
    /// </summary>
    public uint AdditionalEnemiesPerWave = 75;
    public uint EnemyCountVelocity = 10;

    public float DefaultDownTime = 5f;
    /// <summary>
    /// Boid count at or below which a wave counts as cleared. Easy waves use five fewer and hard
    /// waves five more.
    /// </summary>
    public int DefaultClearanceCount = 10;

    /// <summary>
    /// Radius around the world origin at which procedural swarms appear.
    /// </summary>
    public float SpawnDistance = 1000;

    public GameObject DefaultSpawnVfx;
    /// <summary>
    /// Invoked with the 1-based wave number, which counts scripted and procedural waves together.
    /// </summary>
    public UnityEvent<int> OnWaveSpawn = new UnityEvent<int>();

    private EntityManager eManager;

    private Entity boidInfoEntity;

    private Entity gameStatEntity;

    private PlayerBridge player;

    private StationBridge station;

    private void Awake()
    {
        eManager = World.DefaultGameObjectInjectionWorld.EntityManager;
        // Both entities are stored here because the coroutines read their components directly
        // through eManager.
        ECSUtils.GetOrCreateSingletonEntity<BoidInfo>(eManager, out boidInfoEntity);
        ECSUtils.GetOrCreateSingletonEntity<GameStats>(eManager, out gameStatEntity);
        player = FindObjectOfType<PlayerBridge>();
        station = FindObjectOfType<StationBridge>();
    }

    void Start()
    {
        StartCoroutine(StartSpawningWaves());
    }

    IEnumerator StartSpawningWaves()
    {
        yield return new WaitForSeconds(5f);
        var waveCount =1;
        // Spawn Scripted Waves
        foreach (var data in ScriptedWaves)
        {
            Debug.Log("Spawning Scripted Wave " + waveCount);
            OnWaveSpawn.Invoke(waveCount);
            waveCount++;
            yield return StartCoroutine(SpawnWave(data));
        }
        Debug.Log("Reached End of Scripted Waves, now Spawning Infinite Ones");
        // The count starts at 1, so the first procedural wave already has 750 + 75 = 825 enemies
        // with the defaults.
        uint infWaveCount = 1;
        // Spawn Infinite Waves
        while (gameObject.activeInHierarchy)
        {
            WaveData wData = new WaveData();

            // The increment itself grows, so with the defaults the waves have 825, then 750 + 2 ×
            // 85 = 920, then 750 + 3 × 95 = 1035.
            var enemyCount = BeginningEnemyCount + (infWaveCount * AdditionalEnemiesPerWave);

            // The roll gives 0 to 6, and rolls above 4 reach the default mixed case unless the
            // rules below override them.
            int waveType = (int)(Random.value * 7);

            var boidInfo = eManager.GetComponentData<BoidInfo>(boidInfoEntity);

            var gamestats = eManager.GetComponentData<GameStats>(gameStatEntity);

            var turretCount = gamestats.TurretsAlive;

            // The player and station are looked up again each wave, so ones created or replaced
            // after Awake are still found.
            if (player == null)
            {
                player = FindObjectOfType<PlayerBridge>();

            }
            if (station == null)
            {
                station = FindObjectOfType<StationBridge>();
            }
            if (player == null)
            {
                Debug.LogWarning("wave manager cannot find player");
            }
            if (station == null)
            {
                Debug.LogWarning("wave manager cannot find station");
            }

            // A missing player or station counts as zero health, which makes it defenseless below.
            var playerHealth = player != null ? player.CurrentHealth : 0;
            var stationHealth = station != null ? station.CurrentHealth : 0;

            bool playerDefenseless = playerHealth < 25;
            bool stationDefenseless = stationHealth < 100;

            // First stage: go easy when the station is weak and either the player is weak or fewer
            // than 5 turrets remain. Otherwise, when everything is strong and the roll was 0,
            // force a hard wave.
            if ((playerDefenseless || turretCount< 5) && stationDefenseless)
            {
                // Go Easy on player
                waveType = 0;
                Debug.Log("Going Easy on Player, cause they are defenseless");
            }
            else if (!playerDefenseless && !stationDefenseless && turretCount > 2 && waveType == 0)
            {
                // if no attacks are defenseless, and standard wave is however impending, be Stronger this time!.
                waveType = 1;
                Debug.Log("Not going easy on the palyer, cause they are strong.");
            }
            // Second stage overrides the first. A player-focused wave needs a weak player, a
            // healthy station and more than 2 turrets, unless the roll was 4.
            if (playerDefenseless && !stationDefenseless && turretCount > 2 && waveType != 4)
            {
                // Attack Player, if they are defenseless, unless a turret attack has been recenetly issued
                waveType = 3;
                Debug.Log("Anti player wave, cause they are vulnerable");
            }
            else if (turretCount > (ulong)waveCount || turretCount > 0.05f * enemyCount)
            {
                // player more units, if disabled turrets are significant forces to oppose
                waveType = 4;
                Debug.Log("Attacking turrets, cause there is a lot of them");
            }
            else if (turretCount < 3 && waveType != 0)
            {
                // if there turrets are all dead, and the wave isn't easy, attack station
                waveType = 2;
                Debug.Log("Attacking Station, cause there are no turrets");
            }


            // With 825 enemies the sizes are: easy 412, hard 1072, station 544, player 825, turret
            // 412 and mixed 825.
            switch (waveType)
            {
                case 0:
                    // standard wave
                    Debug.Log("Spawning easy wave");
                    uint easyWaveEnemyCount  = (uint)(enemyCount * 0.5f);
                    wData = ProcedualWave(BoidType.STANDARD, 0.25f, easyWaveEnemyCount, 0.6f);
                    wData.WaveDownTime = DefaultDownTime + 2;
                    // These values replace the down time and clearance that ProcedualWave derived
                    // from the unit count, so with defaults an easy wave rests 7 s and clears at 5
                    // boids.
                    wData.WaveClearnaceBoidCount = DefaultClearanceCount - 5;
                    break;
                case 1:
                    // standard wave
                    Debug.Log("Spawning hard wave");
                    uint hardWaveEnemyCount = (uint)(enemyCount * 1.3f);
                    wData = ProcedualWave(BoidType.STANDARD, 0.6f, hardWaveEnemyCount, 0.25f);
                    wData.WaveDownTime = DefaultDownTime - 2;
                    wData.WaveClearnaceBoidCount = DefaultClearanceCount + 5;

                    break;
                case 2:
                    // anti station wave
                    Debug.Log("Spawning station wave");

                    wData = ProcedualWave(BoidType.ANTIBASE, 0.4f, (uint)(enemyCount * 0.66f), 0.35f);
                    wData.WaveDownTime = DefaultDownTime;
                    wData.WaveClearnaceBoidCount = DefaultClearanceCount;

                    break;
                case 3:
                    // anti player wave
                    Debug.Log("Spawning player wave");
                    wData = ProcedualWave(BoidType.ANTIPLAYER, 0.35f, enemyCount, 0.4f);
                    wData.WaveDownTime = DefaultDownTime;
                    wData.WaveClearnaceBoidCount = DefaultClearanceCount;

                    break;
                case 4:
                    // anti turret wave

                    Debug.Log("Spawning turret wave");
                    wData = ProcedualWave(BoidType.ANTITURRET, 0.4f, (uint)(enemyCount *0.5f), 0.35f);
                    wData.WaveDownTime = DefaultDownTime;
                    wData.WaveClearnaceBoidCount = DefaultClearanceCount;

                    break;
                default:
                    // mixed wave
                    Debug.Log("Spawning mixed wave");

                    wData = ProcedualWave(BoidType.STANDARD, 1f, enemyCount, 0.5f);
                    wData.WaveDownTime = DefaultDownTime;
                    wData.WaveClearnaceBoidCount = DefaultClearanceCount;

                    break;
            }
            OnWaveSpawn.Invoke(waveCount);
            waveCount++;
            infWaveCount++;
            AdditionalEnemiesPerWave += EnemyCountVelocity;
            // Waits for the whole wave, including its clearance and down time, before building the
            // next one.
            yield return StartCoroutine(SpawnWave(wData));
        }

        yield return null;
    }

    WaveData ProcedualWave(BoidType boidType, uint totalUnits, float breakUpChance)
    {
        // With zero variation every random weight falls under 0.125 and is dropped, so only
        // boidType is spawned.
        return ProcedualWave(boidType, 0, totalUnits, breakUpChance); ;
    }

    WaveData ProcedualWave(BoidType boidType, float variation, uint totalUnits, float breakUpChance)
    {

        // Weights are indexed by (int)boidType, which assumes BoidType values run from 0 up to the
        // count minus one.
        float[] weights = new float[System.Enum.GetValues(typeof(BoidType)).Length];

        for (int i = 0; i < System.Enum.GetValues(typeof(BoidType)).Length; i++)
        {
           // Each other type gets a weight of up to variation, and any weight below 0.125 is
           // zeroed. With variation 0.25, a type survives only when the roll is at least 0.5.
           weights[i] = variation * Random.value;

           if (weights[i] < 0.125f)
           {
               weights[i] = 0;
            }
        }
        // Set after the loop, so the main type always has weight 1 and the total can never be zero
        // on this path.
        weights[(int)boidType] = 1;

        return ProcedualWave(weights, totalUnits, breakUpChance);
    }

    WaveData ProcedualWave(float[] typeWeights, uint totalUnits, float breakUpChance)
    {
        var boidTypeCount = System.Enum.GetValues(typeof(BoidType)).Length;
        if (typeWeights.Length != boidTypeCount)
        {
            Debug.LogWarning("Incorrect number of weights in Wave Manager. Should be " + boidTypeCount);
            return new WaveData();
        }

        WaveData wData = new WaveData();
        wData.WaveDownTime = DefaultDownTime;
        // Later overwritten by the switch for procedural waves. For example, 825 units give 82.
        wData.WaveClearnaceBoidCount = (int)Mathf.Clamp(totalUnits*0.1f, 5, 100);
        wData.SwarmsToSpawn = new List<SwarmSpawnData>();

        float totalWeight = 0;
        foreach (var weight in typeWeights)
        {
            totalWeight += weight;
        }

        for (int i = 0; i < boidTypeCount; i++)
        {
            BoidType boidType = (BoidType)i;
            // Shares are truncated. Weights of 1 and 0.2 over 825 units give 687 and 137.
            var unitCount = (uint)(totalUnits * (typeWeights[i] / totalWeight));
            if (unitCount == 0)
            {
                continue;
            }
            float spawnDelayMulitplier = 1;

            // Each successful roll halves the remaining units and emits one half as a swarm, so
            // 687 becomes swarms of 343 and 343. Splitting stops once 5 or fewer units remain.
            if (unitCount > 5)
            {
                while (Random.value < breakUpChance)
                {
                    var pos = Random.onUnitSphere * SpawnDistance;
                    // The height is squashed without renormalizing, so split swarms can sit closer
                    // than SpawnDistance.
                    pos.y *= 0.3f;

                    unitCount /= 2;
                    
                    wData.SwarmsToSpawn.Add(
                        new SwarmSpawnData()
                        {
                            boidType = boidType,
                            DelayAfterSpawn = 4 / spawnDelayMulitplier,
                            DelayBeforeSpawn = 1,
                            count = unitCount,
                            position = pos,
                            radius = Mathf.Clamp(Mathf.Pow(unitCount * 9000, 0.3f), 10, 500),
                            spawnVfx = DefaultSpawnVfx,

                        });

                    // Later splits wait less after spawning: 4 s, then 2 s, then about 1.33 s.
                    spawnDelayMulitplier += 1;
                    if (unitCount <= 5)
                    {
                        break;
                    }
                }
               
            }
            Vector3 finalPos = Random.onUnitSphere;
            finalPos.y *= 0.3f;
            // Renormalized after the squash, so the final swarm always sits exactly SpawnDistance
            // from the origin. Its radius, count divided by 5, is not clamped.
            finalPos = finalPos.normalized * SpawnDistance;
            wData.SwarmsToSpawn.Add(
            new SwarmSpawnData()
            {
                boidType = boidType,
                DelayAfterSpawn = 4 / spawnDelayMulitplier,
                DelayBeforeSpawn = 1,
                count = unitCount,
                position = finalPos,
                radius = unitCount / 5f,
                spawnVfx = DefaultSpawnVfx,

            });
        }

        return wData;
    }

    IEnumerator SpawnWave(WaveData waveData)
    {
        foreach (var swarmData in waveData.SwarmsToSpawn)
        {
            yield return StartCoroutine(SpawnSwarm(swarmData));
        }
        var boidInfo = eManager.GetComponentData<BoidInfo>(boidInfoEntity);
        // Polls every 0.25 s because the count changes only when InfoSystem updates BoidInfo.
        while (boidInfo.currentBoidCount > waveData.WaveClearnaceBoidCount)
        {
            yield return new WaitForSeconds(0.25f);
            boidInfo = eManager.GetComponentData<BoidInfo>(boidInfoEntity);

        }
        Debug.Log("Wave Finished, Down Time");
        yield return new WaitForSeconds(waveData.WaveDownTime);

        yield return null;
    }

    IEnumerator SpawnSwarm(SwarmSpawnData swarmSpawnData)
    {
        // Draws a red editor line from the spawn point toward the origin, as long as the radius,
        // for DelayAfterSpawn seconds.
        Debug.DrawLine(swarmSpawnData.position, swarmSpawnData.position - swarmSpawnData.position.normalized * swarmSpawnData.radius, Color.red, swarmSpawnData.DelayAfterSpawn);
        if (swarmSpawnData.spawnVfx != null)
        {
            var spawnVfx = Instantiate(swarmSpawnData.spawnVfx, swarmSpawnData.position, Quaternion.LookRotation(-swarmSpawnData.position));
            // The effect faces the origin and is scaled to the swarm radius plus 10.
            spawnVfx.transform.localScale = Vector3.one * (swarmSpawnData.radius + 10);
        }
        else
        {
            var spawnVfx = Instantiate(DefaultSpawnVfx, swarmSpawnData.position, Quaternion.LookRotation(-swarmSpawnData.position));
            spawnVfx.transform.localScale = Vector3.one * (swarmSpawnData.radius + 10);
        }
        yield return new WaitForSeconds(swarmSpawnData.DelayBeforeSpawn);
        // A temporary spawner is created, used once after an end-of-frame wait, and destroyed
        // after another end-of-frame wait.
        var spawner = new GameObject("SwarmSpawner").AddComponent<SwarmSpawner>();
        spawner.transform.position = swarmSpawnData.position;
        spawner.transform.rotation = Quaternion.LookRotation(-swarmSpawnData.position);
        yield return new WaitForEndOfFrame();
        spawner.SpawnWave(swarmSpawnData.boidType, swarmSpawnData.position, swarmSpawnData.radius, swarmSpawnData.count);
        yield return new WaitForEndOfFrame();
        Destroy(spawner.gameObject);
        // Makes the swarm's total time about DelayAfterSpawn. With 4 s and a 1 s lead-in, this
        // waits 3 more seconds.
        yield return new WaitForSeconds(swarmSpawnData.DelayAfterSpawn - swarmSpawnData.DelayBeforeSpawn);
        yield return null;
    }
}
