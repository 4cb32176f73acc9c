/*
 * Applies pending damage to entities that carry DamagedTag and HealthComponentData, recording each
 * change in a parallel command buffer so the writes take effect only when that buffer is played
 * back.
 */
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public partial struct DamageTakenJob : IJobEntity
{
    public EntityCommandBuffer.ParallelWriter ecBuffer;

    void Execute([EntityIndexInQuery] int entityIndexInQuery, in Entity entity, in DamagedTag damage,
        in HealthComponentData healthData)
    {
        var editedData = healthData;

        // For example, health 10 and damage 12 give -2, so a non-ship entity is marked with
        // KillAbleData, while a ship is never marked here.
        if (healthData.CurrentHealth - damage.Ammount <= 0 && damage.DamagedEntity != EntityTypes.Ship)
        {
            ecBuffer.AddComponent(entityIndexInQuery, entity,
                new KillAbleData {KilledEntity = damage.DamagedEntity, KilledBy = damage.DamagedBy});
        }

        editedData.CurrentHealth -= damage.Ammount;
        ecBuffer.SetComponent(entityIndexInQuery, entity, editedData);
        // Removing the tag keeps the same hit from being applied again on the next run.
        ecBuffer.RemoveComponent<DamagedTag>(entityIndexInQuery, entity);
    }
}
