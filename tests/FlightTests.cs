/*
 * Drives the whole game through Play. Each test opens the main menu, enters the game scene, sends
 * named input commands and frame counts, and then checks ship flight, effects, firing heat, death
 * and respawn, and the switches between action, strategy and game over. Play.Seconds converts
 * seconds to frames at 60 per second, so the time thresholds below assume 60 frames per second.
 */
using System.Linq;
using Spaceshooter;
using UnityEngine;
using Xunit;

/// <summary>Jobs 5, 6, 10, 12 and 19: flying, shooting, dying and the modes of play.</summary>
public class FlightTests
{
    [Fact]
    public void ThrustAndRotationMoveAndTurnTheShipWithCameraHudGlowAndSound()
    {
        Play.Game();
        var plane = Play.Get<SpacePlaneController>();
        var start = plane.transform.position;
        // Holding thrust (0, 1) for 60 frames, about one second, must move the ship more than 50
        // units along +z and push EngineStrength above 0.9.
        Play.Do("press Thrust 0 1", "frames 60");
        Assert.True(plane.transform.position.z - start.z > 50);
        Assert.True(plane.EngineStrength > 0.9f);
        // The exhaust glow is read from its material's _thrust float and the engine sound from its
        // volume. Both must be above one half while thrusting.
        Assert.True(Play.Obj("Exhaust").GetComponent<Renderer>().material.GetFloat("_thrust") > 0.5f);
        Assert.True(Play.Obj("EngineSound").GetComponent<AudioSource>().volume > 0.5f);
        Assert.True(Vector3.Distance(Camera.main.transform.position, plane.transform.position) < 40);
        // The forward HUD icon must sit within 5 units of the point 150 units ahead of the ship
        // along its forward axis.
        var hud = Play.Obj("ForwardIcon").transform.position;
        Assert.True(Vector3.Distance(hud, plane.transform.position + plane.transform.forward * 150) < 5);

        // Rotation (1, 0) held for 60 frames must yaw the nose toward +x. A forward.x above 0.2
        // means roughly 11.5 degrees or more away from +z.
        Play.Do("release Thrust", "press Rotation 1 0", "frames 60", "release Rotation");
        Assert.True(plane.transform.forward.x > 0.2f);

        plane.ControlMode = ControlModes.Direct;
        var forward = plane.transform.forward;
        Play.Do("press Rotation 0 1", "frames 30", "release Rotation", "frames 30");
        Assert.True(Vector3.Angle(forward, plane.transform.forward) > 10);
    }

    [Fact]
    public void ShootingSpawnsBulletsThatExpireAndOverheatLocksFiring()
    {
        Play.Game();
        var shooter = Play.Get<ShooterBehaviour>();
        Play.Do("press Shoot", "frames 30");
        var fired = Play.Single<GameStats>().BulletsFired;
        Assert.True(fired >= 4);
        Assert.True(Play.All<BulletData>().Count(b => b.entityType == EntityTypes.PlayerBullet) >= 4);
        Assert.True(Play.Obj("ShootingSound").GetComponent<AudioSource>().pitch > 0.7f);
        // The first BulletData entity must have moved exactly one 60 Hz frame's distance,
        // flightSpeed / 60, from previousPos to its position, to two decimal places. For example,
        // a speed of 600 gives 10 units.
        var shot = Play.Entities.CreateEntityQuery(typeof(BulletData)).ToEntityArray(Unity.Collections.Allocator.Temp)[0];
        var data = Play.Entities.GetComponentData<BulletData>(shot);
        Assert.Equal(data.flightSpeed / 60, Unity.Mathematics.math.distance(data.previousPos, Play.Entities.GetComponentData<Unity.Transforms.LocalTransform>(shot).Position), 2);

        // Firing continuously for 30 frames plus 6.5 seconds (7 s in all) leaves the gun unlocked,
        // but by 8 s it has overheated. The overheat sound has played once, and the following 60
        // frames add no bullets.
        Play.Seconds(6.5f);
        Assert.False(shooter._isReloading);
        Play.Seconds(1);
        Assert.True(shooter._isReloading);
        Assert.Equal(1, Play.Obj("OverheatSound").GetComponent<AudioSource>().PlayCount);
        fired = Play.Single<GameStats>().BulletsFired;
        Play.Do("frames 60");
        Assert.Equal(fired, Play.Single<GameStats>().BulletsFired);

        // After Shoot is released, 4.5 seconds of cooling lift the lock and play the ready sound
        // once. By then no player bullet is left alive.
        Play.Do("release Shoot");
        Play.Seconds(4.5f);
        Assert.False(shooter._isReloading);
        Assert.Equal(1, Play.Obj("ReadySound").GetComponent<AudioSource>().PlayCount);
        Assert.Equal(0, Play.All<BulletData>().Count(b => b.entityType == EntityTypes.PlayerBullet));
    }

    [Fact]
    public void ShootActionSetsAndClearsPlayerInput()
    {
        Play.Game();
        // The Shoot action maps directly onto the shoot flag of the PlayerInput singleton: press
        // sets it, release clears it.
        Play.Do("press Shoot");
        Assert.True(Play.Single<PlayerInput>().shoot);
        Play.Do("release Shoot");
        Assert.False(Play.Single<PlayerInput>().shoot);
    }

    [Fact]
    public void AtZeroHealthTheShipDiesAndRespawnsAtTheHangar()
    {
        Play.Game();
        var bridge = Play.Get<PlayerBridge>();
        var input = bridge.GetComponent<SpacePlaneInput>();
        // 600 damage is more than the 500 health the ship respawns with. Within two frames input
        // is off, the health bar reads 0 and a DeathVfx clone exists. Thrust pressed while dead
        // must leave the controller's thrust at zero.
        Play.Damage(Play.SingleEntity<PlayerBridgeComponent>(), 600, EntityTypes.Ship);
        Play.Do("frames 2");
        Assert.False(input.takingInputs);
        Assert.Equal(0, Play.Obj("ShipHealthBar").GetComponent<HealthBar>().HealthAmmount);
        Assert.NotNull(Play.Obj("DeathVfx(Clone)"));
        Play.Do("press Thrust 0 1", "frames 10");
        Assert.Equal(Vector2.zero, bridge.GetComponent<SpacePlaneController>().controlls.thrust);

        // Five seconds later the ship is back. Health is 500 on both the bridge and its entity,
        // the ship is within one unit of (60, 10, 0) and the effect is gone. Two more seconds
        // there lead to strategy mode.
        Play.Seconds(5);
        Assert.True(input.takingInputs);
        Assert.Equal(500, bridge.CurrentHealth);
        Assert.Equal(500, Play.Entities.GetComponentData<HealthComponentData>(Play.SingleEntity<PlayerBridgeComponent>()).CurrentHealth);
        Assert.True(Vector3.Distance(new Vector3(60, 10, 0), bridge.transform.position) < 1);
        Assert.Null(Play.Obj("DeathVfx(Clone)"));
        Play.Seconds(2);
        Assert.NotNull(Play.Obj("StrategyMode"));
        bridge.DamageHealth(500);
        Assert.False(input.takingInputs);
    }

    [Fact]
    public void HangarLeadsToStrategyWhoseCameraPansZoomsAndMovesAndLaunchLeadsBack()
    {
        Play.Game();
        var plane = Play.Get<SpacePlaneController>();
        var cameraInfo = Play.Single<CameraInfo>();
        Assert.True(Vector3.Distance(Camera.main.transform.position, cameraInfo.transform.Position) < 1);
        // The ship is placed at (60, 0, -10) flying +z at 10 units per second, near the respawn
        // point. Within 2.5 seconds this must switch to strategy mode, remove ActionMode and
        // Hangar, and show the cursor.
        plane.SetPosVelRotAng(new Vector3(60, 0, -10), new Vector3(0, 0, 10), Quaternion.identity, Vector3.zero);
        Play.Seconds(2.5f);
        Assert.NotNull(Play.Obj("StrategyMode"));
        Assert.Null(Play.Obj("ActionMode"));
        Assert.Null(Play.Obj("Hangar"));
        Assert.True(Cursor.visible);

        var camera = Camera.main.transform;
        Assert.Equal("StrategyCamera", camera.name);
        var orbit = camera.GetComponent<Level.OrbitCam>();
        var forward = camera.forward;
        // A pan with mouse delta 10 over two frames must swing the view more than 10 degrees. One
        // scroll step must shorten the orbit distance. MoveCamera (0, 1) for 30 frames must move
        // the target more than 10 units.
        Play.Do("press PanCamera", "press MouseDelta 10 0", "frames 2", "release MouseDelta", "release PanCamera");
        Assert.True(Vector3.Angle(forward, camera.forward) > 10);
        var distance = orbit.currentDistance;
        Play.Do("press MouseScrolle 1", "frames 2", "release MouseScrolle");
        Assert.True(orbit.currentDistance < distance);
        var target = orbit.target;
        Play.Do("press MoveCamera 0 1", "frames 30", "release MoveCamera");
        Assert.True(Vector3.Distance(target, orbit.target) > 10);

        // Launch returns the game to action mode within 1.5 seconds, with the ship facing within 2
        // degrees of +z and Main Camera active again.
        Play.Do("click LaunchButton");
        Play.Seconds(1.5f);
        Assert.True(Vector3.Angle(Vector3.forward, plane.transform.forward) < 2);
        Assert.NotNull(Play.Obj("ActionMode"));
        Assert.NotNull(Play.Obj("Hangar"));
        Assert.Equal("Main Camera", Camera.main.name);

        Play.Get<InteractionMethodToggle>().SwitchToGameOver();
        Play.Seconds(2);
        Assert.True(Vector3.Distance(Play.Obj("GameOverCamPos").transform.position, Play.Obj("CineCam").transform.position) < 1);
    }
}
