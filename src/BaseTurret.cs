/*
 * Turret settings asset, made from the asset menu and edited in the inspector, holding fire,
 * targeting, burst, cost, health, hitbox and rotation values. GetComponentData turns the fire,
 * burst, targeting and rotation values into a fresh runtime TurretComponentData for a turret.
 */
using TMPro;
using Unity.Entities;
using UnityEngine;

[CreateAssetMenu(fileName = "TurretSettings", menuName = "ScriptableObjects/TurretSettings/TurretSettings")]
public class BaseTurret : ScriptableObject
{


    // Authoring temporary components
    [Header("Fire Settings")]
    [SerializeField] public float ScatterAngle = 15.0f;
    [SerializeField] public float FireDelay = 0.2f;

    [SerializeField] public int MultiShot = 1;

    [SerializeField] public float TargetAngle = 25f;
    [SerializeField] public float TargetingDistance = 1000f;

    [SerializeField] public int BurstRounds = 1;

    [SerializeField] public float burstDelta = 0.2f;

    [Header("Resources")]
     [SerializeField] public Resources.Resource[] costs;


    [Header("Health Settings")]

    [SerializeField] public HealthComponentData HealthComponent;

    [Header("Hitbox Settings")]

    [SerializeField] public CollisionTagData CollisionTagData;


    // Gameplay Components
    [Header("Rotation Settings")]
    [SerializeField] public float RotationSpeed = 3f;

    /// <summary>
    /// The index i is stored as settingsRef exactly as given. Cooldown, burst time and rounds fired
    /// start at zero. Costs, health and hitbox data are not copied into the result.
    /// </summary>
    public TurretComponentData GetComponentData(int i)
    {
        var data = new TurretComponentData
        {
            MultiShot = MultiShot,
            FireDelay = FireDelay,
            FireCooldown = 0.0f,
            TargetingDistance = TargetingDistance,

            ScatterAngle = ScatterAngle,
            BurstRounds = BurstRounds,
            RotationSpeed = RotationSpeed,
            TargetAngle = TargetAngle,
            burstDelta = burstDelta,
            burstTime = 0,
            BurstRoundsFired = 0,
            settingsRef = i
        };

        return data;
    }
}
