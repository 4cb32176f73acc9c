using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
namespace Resources
{
    /// <summary>
    /// A blob as they are more performant to read for parallel access (especially large data access in RAM)
    /// </summary>
    public struct ResourceBlob
    {
        /// <summary>
        /// Blob data is read-only after creation, so costs or drops cannot be changed at runtime.
        /// </summary>
        public BlobArray<Resource> resources;
    }


    /// <summary>
    /// A SIngleton, only one instance of this component will exist. Holds all possible resource types and their resource banks.
    /// 
    /// </summary>
    public struct ResourceBank : IComponentData
    {
        /// <summary>
        /// One field per non-VOID ResourceType, so adding a type means adding a field here too.
        /// </summary>
        public double Resources0;
        public double Resources1;
        public double Resources2;
    }


    /// <summary>
    /// Tag of the singleton whose ResourceData buffer holds the pending gains and costs.
    /// </summary>
    public struct PendingTransactionsHolderTag : IComponentData
    {
    }

    /// <summary>
    /// Resource Elements are all Resources that the player has collected.
    /// </summary>
    public struct ResourceData : IBufferElementData
    {
        public ResourceType type;
        /// <summary>
        /// A double keeps amounts exact as whole numbers far beyond the int range.
        /// </summary>
        public double ammount;
    }

    /// <summary>
    /// Resource Types, Update these to change resource types in the game accordingly to what is in use for the prototype.
    /// </summary>
    public enum ResourceType
    {
        /// <summary>
        /// VOID is 0, so a default-initialised ResourceData reads as no resource at all.
        /// </summary>
        VOID, //0
              //First set of Resources (Currently Iron and steel for example)
        Resources0,     //1
                        //Second set of Resources (Currently Voild Crystal and Mana for example)
        Resources1,     //2
                        //Third Set of Resources (currently Laser components and Science) 
        Resources2,     //3 
    }
}
