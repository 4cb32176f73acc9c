/*
 * Copies an array of Resource values into a newly built ResourceBlob, so that the type-and-amount
 * pairs can be stored as a blob asset.
 */
using System;
using UnityEngine;
using Unity.Entities;

namespace Resources
{
    [Serializable]
    public struct Resource
    {
        public ResourceType type;
        public double ammount;

        public static BlobAssetReference<ResourceBlob> GetAsBlob(Resource[] resources)
        {
            // A null array is treated as empty and gives a blob whose resources array has zero
            // length.
            int length = resources == null ? 0 : resources.Length;

            var blobBuilder = new BlobBuilder(Unity.Collections.Allocator.Temp);
            ref ResourceBlob root = ref blobBuilder.ConstructRoot<ResourceBlob>();
            var resourcesArray = blobBuilder.Allocate(ref root.resources, length);
            for (int i = 0; i < length; i++)
                resourcesArray[i] = new Resource()
                { ammount = resources[i].ammount, type = resources[i].type };

            // The reference is allocated persistently, so it outlives the temporary builder that
            // is disposed next.
            var result = blobBuilder.CreateBlobAssetReference<ResourceBlob>(Unity.Collections.Allocator.Persistent);
            blobBuilder.Dispose();
            return result;
        }
    }
}
