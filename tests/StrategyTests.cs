/*
 * Plays strategy mode through its build UI and reads the results from the entities. The Strategy
 * helper starts the game, optionally queues a pending Resources0 gain, switches to strategy and
 * waits two seconds. Tests click tab and option buttons by clone name, with a bracketed index
 * choosing among clones of the same name. They move the mouse in screen pixels and press Place,
 * then check turrets, buildings, the bank and GameStats.
 */
using System.Linq;
using Level;
using Resources;
using Swarm;
using TMPro;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using Xunit;

/// <summary>Jobs 13, 14, 15 and 17: the build menu, turrets and buildings on asteroids.</summary>
public class StrategyTests
{
    static void Strategy(double steel = 0)
    {
        Play.Game();
        // The gain is queued before the switch, so it reaches the bank during the two-second wait.
        if (steel > 0)
            Play.Pending(ResourceType.Resources0, steel);
        Play.Get<InteractionMethodToggle>().SwitchToStrategy();
        Play.Seconds(2);
    }

    static string Text(string name) => Play.Obj(name).GetComponent<TextMeshProUGUI>().text;

    [Fact]
    public void BuildMenuListsTheTabsBuildingsCostsStatsAndBankAndChecksTheCost()
    {
        Strategy();
        // The first tab lists two buildings, and the bank shows its first resource as 0.0 with one
        // decimal.
        Assert.Equal(2, Play.Active("TabButton(Clone)"));
        Assert.Equal(2, Play.Active("BuildingOptionButton(Clone)"));
        Assert.Equal("0.0", Play.Obj("ResourceInfoContents").transform.GetChild(1).GetComponent<TextMeshProUGUI>().text);

        Play.Do("hover BuildingOptionButton(Clone)[1]");
        Assert.NotNull(Play.Obj("BuildingStatsWindow"));
        Assert.Equal("Grenade turret", Text("BuildingName"));
        Play.Do("leave BuildingOptionButton(Clone)[1]");
        Assert.Null(Play.Obj("BuildingStatsWindow"));

        // Choosing the grenade turret with an empty bank shows its description and its costs of
        // 20.0 and 5.0, plays the canvas sound and creates no preview.
        Play.Do("click BuildingOptionButton(Clone)[1]");
        Assert.Equal("Grenade turret: Shoots the nearest enemy.", Text("InfoBarDescText"));
        var costs = Play.Obj("CostContents").transform;
        Assert.Equal("20.0", costs.GetChild(1).GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("5.0", costs.GetChild(3).GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(1, Play.Obj("BuildCanvas").GetComponent<AudioSource>().PlayCount);
        Assert.Null(Play.Obj("GrenadeTurretModel(Clone)"));

        // Pending gains reach the bank within two frames. With 50 and 5 against costs of 20 and 5,
        // the same click now creates the preview. A PlayCount still at 1 shows the sound played
        // only on the refused click.
        Play.Pending(ResourceType.Resources0, 50);
        Play.Pending(ResourceType.Resources1, 5);
        Play.Do("frames 2");
        Assert.Equal("50.0", Play.Obj("ResourceInfoContents").transform.GetChild(1).GetComponent<TextMeshProUGUI>().text);
        Play.Do("click BuildingOptionButton(Clone)[1]");
        Assert.NotNull(Play.Obj("GrenadeTurretModel(Clone)"));
        Assert.Equal(1, Play.Obj("BuildCanvas").GetComponent<AudioSource>().PlayCount);

        // The second tab holds a single option, the resource miner.
        Play.Do("click TabButton(Clone)[1]", "frames 1");
        Assert.Equal(1, Play.Active("BuildingOptionButton(Clone)"));
        Play.Do("hover BuildingOptionButton(Clone)");
        Assert.Equal("Resource miner", Text("BuildingName"));
    }

    [Fact]
    public void TurretPreviewFollowsTheMouseRisesIsRefusedWhenObstructedAndPlacesAChargedTurret()
    {
        Strategy(15);
        Play.Do("click BuildingOptionButton(Clone)", "mouse 960 540");
        var preview = Play.Obj("BasicTurretModel(Clone)").transform;
        // The preview starts within one unit of the origin, and placing it there is refused.
        Assert.True(preview.position.magnitude < 1);
        Play.Do("press Place", "release Place", "frames 2");
        Assert.Equal(0, Play.Count<TurretComponentData>());

        Play.Do("mouse 1400 540");
        var ground = preview.position;
        Assert.True(ground.magnitude > 50);
        Assert.Equal(0, ground.y, 3);
        // Holding ToggleYOffset with a mouse delta of -5 lifts the preview from y 0 to y 5, and
        // the turret is placed at that height.
        Play.Do("press ToggleYOffset", "press MouseDelta 0 -5", "release MouseDelta", "release ToggleYOffset");
        Assert.Equal(5, preview.position.y, 3);
        Play.Do("press Place", "release Place", "frames 2");
        Assert.Equal(1, Play.Count<TurretComponentData>());
        var turret = Play.Entities.CreateEntityQuery(typeof(TurretComponentData)).GetSingletonEntity();
        Assert.Equal(5, Play.Entities.GetComponentData<LocalTransform>(turret).Position.y, 3);
        // The bank drops from 15 to 5, so this turret costs 10, and it counts as both placed and
        // alive.
        Assert.Equal(5, Play.Single<ResourceBank>().Resources0);
        Assert.Equal(1ul, Play.Single<GameStats>().TurretsPlaced);
        Assert.Equal(1ul, Play.Single<GameStats>().TurretsAlive);

        // A Place at this second point adds no turret, and no preview model remains afterward.
        Play.Do("mouse 1400 300", "press Place", "release Place", "frames 2");
        Assert.Equal(1, Play.Count<TurretComponentData>());
        Assert.Null(Play.Obj("BasicTurretModel(Clone)"));
    }

    [Fact]
    public void TurretsAimAtTheNearestBoidFireBurstsWithSoundAndDieAsLost()
    {
        Strategy(15);
        Play.Do("click BuildingOptionButton(Clone)", "mouse 1400 540", "press Place", "release Place", "frames 2");
        var turret = Play.Entities.CreateEntityQuery(typeof(TurretComponentData)).GetSingletonEntity();
        var position = (Vector3)Play.Entities.GetComponentData<LocalTransform>(turret).Position;
        var spawner = new GameObject("TestSwarm").AddComponent<SwarmSpawner>();
        // A single slow boid is spawned 150 units in front of the turret along +z.
        spawner.SpawnWave(BoidType.SLOW, position + new Vector3(0, 0, 150), 10, 1);
        Play.Do("frames 20");
        var forward = math.forward(Play.Entities.GetComponentData<LocalTransform>(turret).Rotation);
        // Within 20 frames the turret faces the boid (forward.z above 0.5, within 60 degrees) and
        // has fired a burst of exactly 3 bullets. The next 30 frames add none, and one second
        // later a second burst brings the total to 6.
        Assert.True(forward.z > 0.5f);
        var fired = Play.Single<GameStats>().BulletsFired;
        Assert.Equal(3ul, fired);
        Play.Do("frames 30");
        Assert.Equal(fired, Play.Single<GameStats>().BulletsFired);
        Play.Seconds(1);
        Assert.Equal(6ul, Play.Single<GameStats>().BulletsFired);

        // 60 damage destroys the turret, counting it as lost and no longer alive.
        Play.Damage(turret, 60, EntityTypes.Turret);
        Play.Do("frames 2");
        Assert.Equal(0, Play.Count<TurretComponentData>());
        Assert.Equal(1ul, Play.Single<GameStats>().TurretsLost);
        Assert.Equal(0ul, Play.Single<GameStats>().TurretsAlive);
    }

    [Fact]
    public void AChosenBuildingGoesOnThePointedAsteroidOncePerPointIsChargedAndMines()
    {
        Strategy(20);
        Play.Do("click TabButton(Clone)[1]", "frames 1", "click BuildingOptionButton(Clone)");
        var asteroid = Play.Entities.CreateEntityQuery(typeof(MountingPointComponentData)).ToEntityArray(Unity.Collections.Allocator.Temp)[0];
        // Pointing the orbit camera's target at the first mounting point, with the mouse at 960
        // 540, puts that asteroid under the cursor.
        Play.Get<OrbitCam>().target = Play.Entities.GetComponentData<LocalTransform>(asteroid).Position;
        Play.Do("mouse 960 540", "frames 2", "press Place", "release Place", "frames 2");
        var building = Play.Entities.CreateEntityQuery(typeof(BuildingComponentData)).GetSingletonEntity();
        Assert.Equal(asteroid, Play.Entities.GetComponentData<Parent>(building).Value);
        Assert.True(Play.Entities.GetComponentData<MountingPointComponentData>(asteroid).filled);
        var bank = Play.Single<ResourceBank>();
        // 20 minus the miner's cost, plus a few frames of mining, leaves the bank between 15 and
        // 15.2.
        Assert.InRange(bank.Resources0, 15, 15.2);

        // A second Place on the filled point adds nothing. Over the next second the miner yields
        // about 2.
        Play.Do("press Place", "release Place", "frames 2");
        Assert.Equal(1, Play.Count<BuildingComponentData>());
        Play.Seconds(1);
        Assert.InRange(Play.Single<ResourceBank>().Resources0 - bank.Resources0, 1.9, 2.1);

        // Emptying the bank makes the next placement unaffordable, so the second point stays
        // empty. The bank then holds only a few frames of mining, under 1.
        Play.Pending(ResourceType.Resources0, -Play.Single<ResourceBank>().Resources0);
        var second = Play.Entities.CreateEntityQuery(typeof(MountingPointComponentData)).ToEntityArray(Unity.Collections.Allocator.Temp)[1];
        Play.Get<OrbitCam>().target = Play.Entities.GetComponentData<LocalTransform>(second).Position;
        Play.Do("frames 2", "press Place", "release Place", "frames 2");
        Assert.Equal(1, Play.Count<BuildingComponentData>());
        Assert.InRange(Play.Single<ResourceBank>().Resources0, 0, 1);
    }
}
