/*
 * Inspector data for the building menu, with tabs carrying a class, thumbnail and UnityEvent
 * callback, and building entries carrying a prefab, cost array and option info. Also defines the
 * ECS mounting-point component with position, scale, rotation and a filled flag.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

[Serializable]
public struct TabItem
{
    [SerializeField] public BuildingClassTypes classType;
    [SerializeField] public Texture thumbnail;
    /// <summary>
    /// When the event is invoked, the callback receives a BuildingOptionInformation argument.
    /// </summary>
    [SerializeField] public UnityEngine.Events.UnityEvent<BuildingOptionInformation> interactionCallback;
}
[Serializable]
public struct BuildingSettings
{
    [SerializeField] public GameObject BuildingPrefab;
    [SerializeField] public Resources.Resource[] costs;
    [SerializeField] public BuildingOptionInformation buildingOptionInfo;
}
public struct MountingPointComponentData : IComponentData
{
    public float3 MountingPosition;
    public float MountingPointScaling;
    public quaternion MountingPointRotation;
    public bool filled;
}
