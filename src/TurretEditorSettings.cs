/*
 * Bundles one turret's prefab, turret settings, bullet data and building-option info into one
 * serializable editor struct.
 */
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

[System.Serializable]
public struct TurretEditorSettings
{
    [SerializeField] public GameObject Turretprefab;
    [SerializeField] public BaseTurret turretSettings;
    [SerializeField] public BulletTypeData bulletData;
    [SerializeField] public BuildingOptionInformation buildingOptionInfo;
}
