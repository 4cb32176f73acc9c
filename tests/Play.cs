using System.Linq;
using Unity.Entities;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as the start program does: the engine, the example's scenes and typed commands.
/// </summary>
static class Play
{
    public static void MainMenu()
    {
        Host.Start();
        Do("frames 2");
    }

    public static void Game()
    {
        MainMenu();
        Do("click MainMenuButton", "frames 3");
    }

    public static void Do(params string[] commands)
    {
        foreach (var command in commands)
            Assert.Equal("", Host.Execute(command));
    }

    public static void Seconds(float seconds) => EngineHost.RunFrames((int)(seconds * 60));

    public static GameObject Obj(string name) => Host.Named(name);

    public static int Active(string name) => EngineHost.LiveObjects.Count(o => o.name == name && o.activeInHierarchy);

    public static T Get<T>() where T : Object => Object.FindObjectOfType<T>();

    public static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;

    public static int Count<T>() => Entities.CreateEntityQuery(typeof(T)).CalculateEntityCount();

    public static T Single<T>() where T : struct, IComponentData => Entities.CreateEntityQuery(typeof(T)).GetSingleton<T>();

    public static Entity SingleEntity<T>() => Entities.CreateEntityQuery(typeof(T)).GetSingletonEntity();

    public static T[] All<T>() where T : struct, IComponentData =>
        Entities.CreateEntityQuery(typeof(T)).ToComponentDataArray<T>(Unity.Collections.Allocator.Temp).ToArray();

    /// <summary>Queues a gain (or, negative, a cost) in the pending transactions, as the game's systems do.</summary>
    public static void Pending(Resources.ResourceType type, double amount) =>
        Entities.GetBuffer<Resources.ResourceData>(SingleEntity<Resources.PendingTransactionsHolderTag>())
            .Add(new Resources.ResourceData { type = type, ammount = amount });

    /// <summary>Queues damage on an entity, as the collision system does.</summary>
    public static void Damage(Entity entity, double amount, EntityTypes type) =>
        Entities.AddComponentData(entity, new DamagedTag { Ammount = amount, DamagedEntity = type, DamagedBy = EntityTypes.EnemyBullet });
}
