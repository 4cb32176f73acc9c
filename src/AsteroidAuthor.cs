/*
 * Authoring component and spawn system that scatter asteroid prefabs inside an elliptical torus.
 * At bake time the authoring object becomes an entity holding a buffer of prefab entries (resource
 * settings, optional mounting point transform, optional collision radius) plus an area component
 * packing the torus radius and ellipse axes. The system spawns when the area's DoSpawn flag is
 * set, then clears it so later updates return early until it is set again. Each asteroid gets a
 * random position, rotation and scale, resource data, a size-scaled collision tag, a hash grid
 * entry and, where the prefab has one, mounting point data. The selection gizmo draws the same
 * torus the spawner samples.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

public class AsteroidAuthor : MonoBehaviour
{
    /// <summary>
    /// Turns the authoring object into one entity with no transform, carrying the prefab buffer and
    /// the spawn area settings.
    /// </summary>
    class Baker : Baker<AsteroidAuthor>
    {
        public override void Bake(AsteroidAuthor authoring)
        {
            var entity = GetEntity(TransformUsageFlags.None);

            // The buffer is added before the null check, so the entity has it even when no
            // settings are given.
            DynamicBuffer<AsteroidPrefabElement> bufferElement = AddBuffer<AsteroidPrefabElement>(entity);

            // With no settings the area component is never added, so the spawn system's update
            // requirement is not met by this entity.
            if (authoring.AsteroidSettings == null)
            {
                return;
            }

            foreach (var setting in authoring.AsteroidSettings)
            {
                // The search also checks the prefab root and returns null when no MountingPoint
                // exists; hasMountingPoint records that for the system.
                MountingPoint mountingPoint = setting.prefab.GetComponentInChildren<MountingPoint>();

                bool hasMountingPoint = mountingPoint != null;

                // A default value marks "no collider"; the spawn system compares against default
                // and then falls back to a radius equal to the asteroid's scale.
                CollisionTagData colliderData = default;
                if (PhysicsUtils.TryGetComponent<CollidableData>(setting.prefab, out var collidable))
                {
                    colliderData = new CollisionTagData { entityType = EntityTypes.World, radius = collidable.Size };
                }

                // The mounting rotation is taken in world space while position and scale are
                // local; only the x component of the scale is kept.
                AsteroidPrefabElement prefabElement = new()
                {
                    Prefab = GetEntity(setting.prefab, TransformUsageFlags.Dynamic),
                    MountingPointRotation = hasMountingPoint ? mountingPoint.transform.rotation : default(quaternion),
                    MountingPosition = hasMountingPoint ? mountingPoint.transform.localPosition : float3.zero,
                    MountingPointScaling = hasMountingPoint ? mountingPoint.transform.localScale.x : 1,
                    HasMountingPoint = hasMountingPoint,
                    asteroidComponentData = new() { GatheringRate = setting.gatheringRate, ResType = setting.resourceType },
                    asteroidColliderData = colliderData
                };

                bufferElement.Add(prefabElement);
            }

            // SpawnArea packs torus radius into x, ellipse major axis into y and minor axis into
            // z, the layout the spawn system reads back.
            var spawnAreaData = new AsteroidAreaComponentData
            {
                Center = authoring.transform.position,
                Rotation = authoring.transform.rotation,
                SpawnArea = new float3(authoring.torusRadius, authoring.ellipseMajorAxis, authoring.ellipseMinorAxis),
                SpawnAmmount = authoring.AsteroidAmmount,
                ScaleRange = authoring.ScaleRange,
                DoSpawn = true,
                DidSpawn = false
            };
            AddComponent(entity, spawnAreaData);
        }
    }

    [Header("Asteroid Settings")]
    [SerializeField] public AsteroidSettingsData[] AsteroidSettings;
    /// <summary>
    /// Instances spawned per prefab entry, not in total: three settings with 500 give 1500
    /// asteroids.
    /// </summary>
    public int AsteroidAmmount = 500;
    /// <summary>
    /// x is the lowest and y the upper end of the uniform random scale.
    /// </summary>
    public Vector2 ScaleRange = new Vector2(1, 1);

    [Header("Spawn area settings")]
    public float torusRadius = 5f;
    public float ellipseMajorAxis = 1f;
    public float ellipseMinorAxis = 0.5f;

    [Header("Gizmo settings")]
    public Color torusColor = Color.green;
    /// <summary>
    /// The inspector keeps segment counts at 3 or more, so the angle step below stays finite.
    /// </summary>
    [Range(3, 128)]
    public int torusSegments = 48;
    [Range(3, 64)]
    public int ellipseSegments = 24;

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = torusColor;
        DrawEllipticalTorus(transform.position, transform.rotation, torusRadius, ellipseMajorAxis, ellipseMinorAxis, torusSegments, ellipseSegments);

    }

    /// <summary>
    /// Walks a grid of ring slices by ellipse points; each cell draws one segment along its ellipse
    /// and one to the same ellipse point on the next slice.
    /// </summary>
    void DrawEllipticalTorus(Vector3 center, Quaternion rotation, float radius, float majorAxis, float minorAxis, int torusSegments, int ellipseSegments)
    {
        // For example 48 segments give 2π/48, a step of 7.5 degrees.
        float torusSegmentAngle = 2f * Mathf.PI / torusSegments;
        float ellipseSegmentAngle = 2f * Mathf.PI / ellipseSegments;

        for (int t = 0; t < torusSegments; t++)
        {
            float currentTorusAngle = t * torusSegmentAngle;
            // On the last slice this reaches exactly 2π, so the final lines close back onto the
            // first slice.
            float nextTorusAngle = (t + 1) * torusSegmentAngle;

            // Rotacja wokó³ osi Y o k¹t torusAngle
            Quaternion currentTorusRotation = Quaternion.AngleAxis(currentTorusAngle * Mathf.Rad2Deg, Vector3.up);
            Quaternion nextTorusRotation = Quaternion.AngleAxis(nextTorusAngle * Mathf.Rad2Deg, Vector3.up);

            // Wektory rzutu na p³aszczyznê XZ po rotacji torusa
            Vector3 currentTorusPoint = center + rotation * (currentTorusRotation * Vector3.forward * radius);
            Vector3 nextTorusPoint = center + rotation * (nextTorusRotation * Vector3.forward * radius);

            // Rysowanie siatki eliptycznej
            for (int e = 0; e < ellipseSegments; e++)
            {
                float currentEllipseAngle = e * ellipseSegmentAngle;
                float nextEllipseAngle = (e + 1) * ellipseSegmentAngle;

                // Tworzymy eliptyczne punkty na p³aszczyŸnie YZ
                Vector3 currentEllipsePoint = new Vector3(0, Mathf.Cos(currentEllipseAngle) * minorAxis, Mathf.Sin(currentEllipseAngle) * majorAxis);
                Vector3 nextEllipsePoint = new Vector3(0, Mathf.Cos(nextEllipseAngle) * minorAxis, Mathf.Sin(nextEllipseAngle) * majorAxis);

                // Przekszta³camy lokalne punkty na przestrzeñ œwiata, uwzglêdniaj¹c rotacjê torusa
                Vector3 currentGlobalPoint = currentTorusPoint + rotation * (currentTorusRotation * currentEllipsePoint);
                Vector3 nextGlobalPoint = currentTorusPoint + rotation * (currentTorusRotation * nextEllipsePoint);

                // Same ellipse angle on the following ring slice, giving the lines that run around
                // the ring.
                Vector3 nextTorusEllipsePoint = nextTorusPoint + rotation * (nextTorusRotation * currentEllipsePoint);

                // Rysowanie linii w przestrzeni œwiata
                Gizmos.DrawLine(currentGlobalPoint, nextGlobalPoint); // Linia eliptyczna w kierunku Z
                Gizmos.DrawLine(currentGlobalPoint, nextTorusEllipsePoint); // Linia eliptyczna w kierunku torusa
            }
        }
    }
}

[WithAll(typeof(AsteroidPrefabElement))]
partial struct AsteroidSpawnSystem : ISystem
{

    public void OnCreate(ref SystemState state)
    {
        // The system only updates while some entity has the area component, which the baker adds
        // only when settings exist.
        state.RequireForUpdate<AsteroidAreaComponentData>();
    }

    public void OnUpdate(ref SystemState state)
    {
        // GetSingleton expects exactly one area entity in the world.
        var asteroidAreaComponent = SystemAPI.GetSingleton<AsteroidAreaComponentData>();
        if (!asteroidAreaComponent.DoSpawn)
        {
            return;
        }

        var asteroidAreaEntity = SystemAPI.GetSingletonEntity<AsteroidAreaComponentData>();

        // Range with int bounds excludes the maximum, so the seed is 1 to int.MaxValue minus 1 and
        // never zero, which Unity.Mathematics.Random does not accept.
        var seed = (uint)UnityEngine.Random.Range(1, int.MaxValue);

        var rng = new Unity.Mathematics.Random(seed);

        // The modified copy is written back through the command buffer, so the flags change at
        // playback, together with the spawned entities.
        asteroidAreaComponent.DoSpawn = false;
        asteroidAreaComponent.DidSpawn = true;

        var ecb = new EntityCommandBuffer(Allocator.Temp);
        ecb.SetComponent(asteroidAreaEntity, asteroidAreaComponent);

        // Every buffer entity is visited, but the position settings all come from the single area
        // component.
        foreach (var (bufferElement, entity) in SystemAPI.Query<DynamicBuffer<AsteroidPrefabElement>>().WithEntityAccess())
        {
            foreach (var prefabElement in bufferElement)
            {
                // SpawnAmmount instances are created for every prefab entry in every buffer.
                for (int i = 0; i < asteroidAreaComponent.SpawnAmmount; i++)
                {
                    // Normalizing a random point of the XZ square gives the ring direction around
                    // the torus.
                    var einheit = math.normalize(new float3(rng.NextFloat(-1, 1), 0, rng.NextFloat(-1, 1)));
                    // A unit direction in the XY plane times a factor in [0, 1) gives a point
                    // inside the unit disc, used as the ellipse cross-section offset.
                    var zufallspunkt = rng.NextFloat() * math.normalize(new float3(rng.NextFloat(-1, 1), rng.NextFloat(-1, 1), 0));
                    // Radial offset is scaled by the major axis along the ring direction and
                    // vertical offset by the minor axis, matching the gizmo's ellipse. Example:
                    // radius 5, major 1, minor 0.5, direction (1,0,0), disc point (0.5,0.5) gives
                    // (5.5, 0.25, 0), turned by the authoring rotation as the gizmo is, plus Center.
                    var zeWert = new float3(asteroidAreaComponent.SpawnArea.y * einheit.x * zufallspunkt.x, asteroidAreaComponent.SpawnArea.z * zufallspunkt.y, asteroidAreaComponent.SpawnArea.y * einheit.z * zufallspunkt.x);
                    float3 spawnPosition = math.rotate(asteroidAreaComponent.Rotation, einheit * asteroidAreaComponent.SpawnArea.x + zeWert) + asteroidAreaComponent.Center;
                    // Instantiation is deferred; spawnEntity is a placeholder the later commands
                    // on the same buffer refer to.
                    var spawnEntity = ecb.Instantiate(prefabElement.Prefab);
                    // Each Euler angle is drawn separately from [0, 2π).
                    var rotation = quaternion.Euler(rng.NextFloat(0, 2 * math.PI), rng.NextFloat(0, 2 * math.PI), rng.NextFloat(0, 2 * math.PI));
                    var scaleValue = rng.NextFloat(asteroidAreaComponent.ScaleRange.x, asteroidAreaComponent.ScaleRange.y);
                    ecb.SetComponent(spawnEntity, new LocalTransform()
                    {
                        Position = spawnPosition,
                        Scale = scaleValue,
                        Rotation = rotation
                    });
                    ecb.AddComponent(spawnEntity, prefabElement.asteroidComponentData);

                    CollisionTagData colliderData;
                    // A nonzero entry comes from the prefab's CollidableData; its radius is scaled
                    // by this asteroid's scale, so Size 2 with scale 1.5 gives 3.
                    if (!prefabElement.asteroidColliderData.Equals(default(CollisionTagData)))
                    {
                        colliderData = prefabElement.asteroidColliderData;
                        colliderData.radius *= scaleValue;
                    }
                    else
                    {
                        // Without collider data the radius is the scale itself.
                        colliderData = new CollisionTagData { entityType = EntityTypes.World, radius = scaleValue };
                    }
                    ecb.AddComponent(spawnEntity, colliderData);
                    // The grid entry copies the spawn position and final collider, so it matches
                    // the LocalTransform set above.
                    ecb.AddComponent(spawnEntity, new HashGridEntity { entityType = EntityTypes.World, Position = spawnPosition, collisionTagData = colliderData });

                    if (prefabElement.HasMountingPoint)
                    {
                        // filled starts false for every new asteroid.
                        ecb.AddComponent(spawnEntity, new MountingPointComponentData { MountingPointRotation = prefabElement.MountingPointRotation, MountingPosition = prefabElement.MountingPosition, MountingPointScaling = prefabElement.MountingPointScaling, filled = false });
                    }
                }
            }
        }
        // Playback creates all entities and applies the flag change; the Temp buffer must then be
        // disposed.
        ecb.Playback(state.EntityManager);
        ecb.Dispose();
    }

    public void OnDestroy(ref SystemState state)
    {
    }
}
