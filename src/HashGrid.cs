/*
 * Each frame, rebuilds a spatial hash of all HashGridEntity entities, bucketed into cubes of side
 * _cellSize and published through the static GridMap. OnUpdate clears the map, sizes it, fills it
 * in a parallel job and waits, so GridMap is complete on return.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

[UpdateAfter(typeof(KillCleaner))]
[UpdateBefore(typeof(LateSimulationSystemGroup))]
public partial class HashGrid : SystemBase
{
    [ReadOnly] public static readonly float _cellSize = 100;
    [ReadOnly] public static NativeParallelMultiHashMap<int, HashGridData> GridMap;

    private EntityQuery _query;

    protected override void OnCreate()
    {
        GridMap = new(0, Allocator.Persistent);
        _query = GetEntityQuery(typeof(HashGridEntity));
    }

    protected override void OnDestroy()
    {
        if (GridMap.IsCreated) GridMap.Dispose();
    }

    protected override void OnUpdate()
    {
        GridMap.Clear();
        // Capacity only grows, because the parallel writer cannot resize and needs one slot per
        // entity.
        if (GridMap.Capacity < _query.CalculateEntityCount())
            GridMap.Capacity = _query.CalculateEntityCount();

        AddToHashGridJob addToHashGridJob = new()
        {
            gridMap = GridMap.AsParallelWriter(),
            cellSize = _cellSize
        };

        addToHashGridJob.ScheduleParallelByRef(Dependency).Complete();
    }

    public static int3 GetCell(float3 pos)
    {
        // Flooring keeps negative coordinates in the correct cell: x = -30 gives floor(-0.3) = -1,
        // not 0.
        return (int3)math.floor(pos / _cellSize);
    }

    public static int Hash(float3 pos)
    {
        return HashCell(GetCell(pos));
    }

    public static int HashCell(int3 cell)
    {
        // Different cells can produce the same hash, so entries under one key may come from
        // several cells.
        return (cell.x * 73856093) ^ (cell.y * 19349663) ^ (cell.z * 83492791);
    }

    [BurstCompile]
    public partial struct AddToHashGridJob : IJobEntity
    {
        public NativeParallelMultiHashMap<int, HashGridData>.ParallelWriter gridMap;
        public float cellSize;

        [BurstCompile]
        private void Execute([EntityIndexInQuery] int idx, in Entity entity, in HashGridEntity hashEntity)
        {
            int hash = HashCell((int3)math.floor(hashEntity.Position / cellSize));
            gridMap.Add(hash, new HashGridData
            {
                entity = entity,
                entityType = hashEntity.entityType,
                pos = hashEntity.Position,
                collisionTagData = hashEntity.collisionTagData
            });
        }
    }
}
