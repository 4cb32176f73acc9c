/*
 * An assembly-internal ECS component holding a single DOTSAudioManager audio type.
 */
using Unity.Entities;

struct AudioClipComponent : IComponentData
{
    public DOTSAudioManager.AudioTypes ClipType;
}
