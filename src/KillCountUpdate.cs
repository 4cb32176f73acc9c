/*
 * Shows wave, live target count and kills from ECS singletons in a text field every frame. Start
 * finds or creates the GameStats singleton entity and resets it to default values. The wave
 * callback and the reset write a changed copy back to the entity, because the component is read as
 * a value.
 */
using TMPro;
using Unity.Entities;
using UnityEngine;

public class KillCountUpdate : MonoBehaviour
{
    EntityManager entityManager;
    public static Entity killCountEntitySingelton;
    public TextMeshProUGUI KillCountText;
    
    void Start()
    {
        entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
        ECSUtils.GetOrCreateSingletonEntity<GameStats>(entityManager, out killCountEntitySingelton);
        ResetStats();
    }

    // Update is called once per frame
    void Update()
    {
        // Skips the frame if the GameStats or BoidInfo singleton is missing or no text field is
        // assigned.
        var singelton = ECSUtils.TryFindSingleton<GameStats>(entityManager, out var gameStats);
        if (singelton == false)
        {
            return;
        }
        
        var findSingleton = ECSUtils.TryFindSingleton<BoidInfo>(entityManager, out var boidInfo);
        if (findSingleton == false)
        {
            return;
        }

        if (KillCountText == null)
        {
            return;
        }
        
        KillCountText.text = $"Wave: {gameStats.Wave}\r\nTargets: {boidInfo.currentBoidCount}\r\nKills: {gameStats.EnemyKills}";
    }
    
    public void OnWaveSpawnCallback(int wave)
    {
        var FoundGamestats = ECSUtils.TryFindSingleton<GameStats>(entityManager, out var gameStats, out var gameStatsEntity);
        if (FoundGamestats == false)
        {
            return;
        }
        // The int wave is cast to ulong. Changing the local copy has no effect until
        // SetComponentData writes it back to the entity.
        gameStats.Wave = (ulong)wave;
        entityManager.SetComponentData(gameStatsEntity,gameStats );
    }

    public void ResetStats()
    {
        var FoundGamestats = ECSUtils.TryFindSingleton<GameStats>(entityManager, out var gameStats, out var gameStatsEntity);
        if (FoundGamestats == false)
        {
            return;
        }

        // A default-constructed GameStats sets every field to its default, so the wave and kill
        // counts start over.
        entityManager.SetComponentData(gameStatsEntity, new GameStats());
    }
}
