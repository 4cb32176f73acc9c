/*
 * Helpers that test whether a ResourceBank can pay a cost, and that queue a cost as negative
 * ResourceData entries on a holder entity's buffer for ResourceManagerSystem to sum into the bank.
 * Checking and charging are separate calls, and GenerateCost does not check funds itself.
 */
using Unity.Entities;

namespace Resources
{
    public class ResourceManagerUtils
    {
        #region COST CHECKERS

        public static double GetResourceOfType(ref ResourceBank bank, ResourceType type)
        {
            switch (type)
            {
                case ResourceType.Resources0:
                    return bank.Resources0;

                case ResourceType.Resources1:
                    return bank.Resources1;

                case ResourceType.Resources2:
                    return bank.Resources2;
            }

            // Types other than the three bank fields read as zero stock.
            return 0;
        }

        public static bool CheckCost(ref ResourceBank bank, ref BlobArray<Resource> costs)
        {
            // Returns false at the first cost that is above its stock, and true for an empty cost
            // array. Entries of the same type are checked one by one rather than summed, so two
            // costs of 4 against a stock of 5 both pass.
            for (int i = 0; i < costs.Length; i++)
                if (GetResourceOfType(ref bank, costs[i].type) < costs[i].ammount)
                    return false;

            return true;
        }

        public static bool CheckCost(ref ResourceBank bank, ref double[] costs)
        {
            // The array is indexed by enum value. An array too short to reach the Resources2 index
            // fails the check, and any extra entries are ignored.
            if (costs.Length <= (int)ResourceType.Resources2 ||
                bank.Resources0 < costs[(int)ResourceType.Resources0] ||
                bank.Resources1 < costs[(int)ResourceType.Resources1] ||
                bank.Resources2 < costs[(int)ResourceType.Resources2])
                return false;

            return true;
        }

        #endregion

        #region COST GENERATORS

        public static void GenerateCost(ref EntityCommandBuffer ecBuffer, Entity resourceBufferHolder, ref BlobArray<Resource> costs)
        {
            for (int i = 0; i < costs.Length; i++)
                ecBuffer.AppendToBuffer(resourceBufferHolder,
                    new ResourceData()
                    {
                        ammount = -costs[i].ammount,
                        type = costs[i].type
                    });
        }

        public static void GenerateCost(ref EntityCommandBuffer ecBuffer, Entity resourceBufferHolder, Resource costs)
        {
            ecBuffer.AppendToBuffer(resourceBufferHolder,
                    new ResourceData()
                    {
                        ammount = -costs.ammount,
                        type = costs.type
                    });
        }

        #endregion
    }
}
