using Unity.Entities;
using UnityEngine;



/// <summary>
/// Component data for base turret entities, Controlls turret behaviour including rotation speed, rate of fire and uses the editor setting reference to access bullet data.
/// </summary>
public struct TurretComponentData : IComponentData
{
    /// <summary>
    /// Both timers count down in seconds; FireCooldown is presumably reset from FireDelay after a
    /// shot, while burstTime is reset from burstDelta between the rounds of one burst.
    /// </summary>
    public float FireCooldown;    // Time until next bullet can be shot
    public int MultiShot;         // How many bullets will be shot in one go
    public float ScatterAngle;    // Angle that the bullet direction will be randomized in
    public float FireDelay;       // How long the interval between shots is
    public float TargetAngle;     // The angle needed to be within to shoot at enemies
    public float TargetingDistance;     // The range the turret will angle towards enemy targets
    /// <summary>
    /// Compared against BurstRoundsFired, so a burst ends once the fired count reaches this value.
    /// </summary>
    public int BurstRounds;       // How many bursts in between shots
    public int BurstRoundsFired;  // How many bursts were fired, used to validate data going across threads
    public float burstDelta;      // Time between burst shots

    public float burstTime;       // Time until burst shoots again

    public float RotationSpeed;   // Speed the turret can turn by

    /// <summary>
    /// Index into the turret settings collection, so it must stay within that list's bounds.
    /// </summary>
    public int settingsRef;
}
