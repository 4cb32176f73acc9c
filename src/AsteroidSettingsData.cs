/*
 * Serializable inspector settings that pair an asteroid GameObject prefab with a resource type and
 * a gathering rate.
 */
using System;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;


[Serializable]
public struct AsteroidSettingsData
{
    public GameObject prefab;
    public Resources.ResourceType resourceType;
    public float gatheringRate;
}
