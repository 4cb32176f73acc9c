/*
 * Bakes a Unity ECS turret catalogue: each entry of EditorSettings becomes one
 * TurretSettingsElement in a dynamic buffer on this object's entity, holding the turret and bullet
 * prefab entities plus cost, collision, health and bullet values.
 */
using Unity.Entities;
using Unity.Entities.Serialization;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

public class TurretAuthoring : MonoBehaviour
{
    [SerializeField] public TurretEditorSettings[] EditorSettings;
    private class Baker : Baker<TurretAuthoring>
    {
        public override void Bake(TurretAuthoring authoring)
        {
            // None, since this entity only carries the buffer and needs no transform.
            var entity = GetEntity(TransformUsageFlags.None);
            var turretElem = AddBuffer<TurretSettingsElement>(entity);


            // Elements are added in array order and index i goes to GetComponentData, so element i
            // lines up with settings entry i; an empty array yields an empty buffer.
            for (int i = 0; i < authoring.EditorSettings.Length; i++)
            {
                // Dynamic keeps transform components on the prefab so spawned turrets can be
                // positioned.
                var prefabEntity = GetEntity(authoring.EditorSettings[i].Turretprefab, TransformUsageFlags.Dynamic);

                turretElem.Add(new TurretSettingsElement
                {
                    PrefabEntity = prefabEntity,
                    TurretData = authoring.EditorSettings[i].turretSettings.GetComponentData(i),
                    costs = Resources.Resource.GetAsBlob(authoring.EditorSettings[i].turretSettings.costs),
                    CollisionTagData = authoring.EditorSettings[i].turretSettings.CollisionTagData,
                    HealthComponent = authoring.EditorSettings[i].turretSettings.HealthComponent,
                    bulletData = new BulletSpawnData
                    {
                        prefab = GetEntity(authoring.EditorSettings[i].bulletData.bulletPrefab, TransformUsageFlags.Dynamic),
                        flightSpeed = authoring.EditorSettings[i].bulletData.bulletSpeed,
                        lifeTime = authoring.EditorSettings[i].bulletData.bulletLifeTime,
                        bulletDamage = authoring.EditorSettings[i].bulletData.bulletDamage,
                        entityType = authoring.EditorSettings[i].bulletData.entityType,
                        bulletDamageArea = authoring.EditorSettings[i].bulletData.bulletDamageArea,
                    },
                });
            }
        }
    }
}
