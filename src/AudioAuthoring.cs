using System;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// Bakes the sounds into a singleton buffer: one element per DOTSAudioManager.AudioTypes value, in
/// that order, because the systems index the buffer by type.
/// </summary>
public class AudioAuthoring : MonoBehaviour
{
    [Serializable]
    public struct AudioClipSettings
    {
        public GameObject AudioPrefab;
        public float Lifetime;
    }

    public AudioClipSettings[] AudioClips;

    /// <summary>
    /// The sound prefab to instantiate and how long its entity lives.
    /// </summary>
    public struct AudioClipElement : IBufferElementData
    {
        public Entity AudioPrefab;
        public float Lifetime;
    }

    class Baker : Baker<AudioAuthoring>
    {
        public override void Bake(AudioAuthoring authoring)
        {
            var buffer = AddBuffer<AudioClipElement>(GetEntity(TransformUsageFlags.None));
            foreach (var clip in authoring.AudioClips)
            {
                buffer.Add(new AudioClipElement
                {
                    AudioPrefab = GetEntity(clip.AudioPrefab, TransformUsageFlags.Dynamic),
                    Lifetime = clip.Lifetime
                });
            }
        }
    }
}
