/*
 * Applies queued resource transactions to the ResourceBank singleton once per frame. OnCreate
 * makes a singleton holder entity that carries a ResourceData buffer. OnUpdate adds each entry's
 * signed amount to a copy of the bank, writes the bank back and empties the buffer. The command
 * buffer system runs after KillableSystemsGroup and before this system, so commands played back by
 * it land before the buffer is read.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.Collections;

namespace Resources
{
    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(KillableSystemsGroup))]
    public class ResourceCommandBufferSystem : EntityCommandBufferSystem
    {

    }

    [UpdateInGroup(typeof(SimulationSystemGroup))]
    [UpdateAfter(typeof(ResourceCommandBufferSystem))]
    [BurstCompile]
    public partial struct ResourceManagerSystem : ISystem
    {
        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            var pendingHolder = state.EntityManager.CreateSingleton<PendingTransactionsHolderTag>();
            state.EntityManager.AddBuffer<ResourceData>(pendingHolder);

            // Requiring both singletons keeps OnUpdate's GetSingleton calls from running when no
            // bank exists.
            state.RequireForUpdate<PendingTransactionsHolderTag>();
            state.RequireForUpdate<ResourceBank>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Finishes any scheduled jobs before the buffer is read on the main thread.
            state.Dependency.Complete();
            var ecb = new EntityCommandBuffer(Allocator.Temp);

            var bank = SystemAPI.GetSingleton<ResourceBank>();
            var bankEntity = SystemAPI.GetSingletonEntity<ResourceBank>();
            var holdEntity = SystemAPI.GetSingletonEntity<PendingTransactionsHolderTag>();

            var resourceData = state.EntityManager.GetBuffer<ResourceData>(holdEntity);

            foreach (var data in resourceData)
                UpdateBank(ref state, ref bank, ref ecb, data);

            ecb.SetComponent(bankEntity, bank);

            resourceData.Clear();

            ecb.Playback(state.EntityManager);
            ecb.Dispose();
        }

        void UpdateBank(ref SystemState state, ref ResourceBank bank, ref EntityCommandBuffer ecb, ResourceData data)
        {
            // Amounts are signed and summed without clamping, so a bank of 10 with entries +5 and
            // -3 ends at 12; any other type leaves the bank unchanged.
            switch (data.type)
            {
                case ResourceType.Resources0:
                    bank.Resources0 += data.ammount;
                    break;

                case ResourceType.Resources1:
                    bank.Resources1 += data.ammount;
                    break;

                case ResourceType.Resources2:
                    bank.Resources2 += data.ammount;
                    break;
            }
        }
    }
}
