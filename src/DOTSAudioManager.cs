/*
 * Spawns one-shot audio entities through entity command buffers by instantiating the clip's prefab
 * at a position with identity rotation and unit scale, then tagging it with the clip's lifetime
 * and an audio type. The system's own create and update do nothing, so the entities appear only
 * when the recorded buffer plays back.
 */
using static AudioAuthoring;
using Unity.Burst;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

[BurstCompile]
public partial struct DOTSAudioManager : ISystem
{
  public enum AudioTypes
  {
    Shoot,
    EnemyShoot,
    Flyby,
    WizzBy,
    Hit,
    EnemyHit,
    Explode,
    TurretDeath,
  }

  [BurstCompile]
  void OnCreate(ref SystemState state) { }

  void OnUpdate(ref SystemState state) { }

  public static void PlayAudio(AudioClipElement clip, AudioTypes clipType,
    float3 position, EntityCommandBuffer ecb)
  {
    var e = ecb.Instantiate(clip.AudioPrefab);
    // SetComponent requires the prefab to already carry LocalTransform, or playback fails.
    ecb.SetComponent(e, new LocalTransform
    {
      Position = position,
      Rotation = quaternion.identity,
      Scale = 1f
    });
    ecb.AddComponent(e, new KillAfterTimeComponent { lifetime = clip.Lifetime });
    ecb.AddComponent(e, new AudioClipComponent { ClipType = clipType });
  }

  public static void PlayAudioParallel(AudioClipElement clip, AudioTypes clipType,
    float3 position, EntityCommandBuffer.ParallelWriter ecb, int sortingKey)
  {
    // The sorting key orders commands recorded from parallel jobs, keeping playback deterministic.
    var e = ecb.Instantiate(sortingKey, clip.AudioPrefab);
    ecb.SetComponent(sortingKey, e, new LocalTransform
    {
      Position = position,
      Rotation = quaternion.identity,
      Scale = 1f
    });
    ecb.AddComponent(sortingKey, e, new KillAfterTimeComponent { lifetime = clip.Lifetime });
    ecb.AddComponent(sortingKey, e, new AudioClipComponent { ClipType = clipType });
  }
}
