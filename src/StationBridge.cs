using System.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Events;
using Unity.Mathematics;

public class StationBridge : MonoBehaviour
{
    [Header("Settings")]
    public float MaxHealth = 500;
    public float ColliderRadius = 5;
    public float HealTime = 240;
    [HideInInspector]public float CurrentHealth { get; private set; } = 500;


    [Space(10), Header("Events")]
    public UnityEvent<float> OnHealthChange = new UnityEvent<float>();
    public UnityEvent OnDeath = new UnityEvent();


    private bool hasDied = false;
    private EntityManager eManager;
    private Entity stationEntity;

    
    private void Awake()
    {
        eManager = World.DefaultGameObjectInjectionWorld.EntityManager;
        // The station is a single shared entity; health, collider, transform and grid data are all
        // attached to it.
        ECSUtils.GetOrCreateSingletonEntity<StationBridgeComponent>(eManager, out stationEntity);

        //construct and fill hp comonent
        eManager.AddComponent<HealthComponentData>(stationEntity);
        eManager.SetComponentData(stationEntity, new HealthComponentData 
        { 
            MaxHealth = MaxHealth,
            CurrentHealth = MaxHealth
        });

        CurrentHealth = MaxHealth;


        //construct and fill collision component.
        eManager.AddComponent<CollisionTagData>(stationEntity);
        CollisionTagData collisionData = new CollisionTagData
        {
            radius = ColliderRadius,
            entityType = EntityTypes.Ship
        };
        eManager.SetComponentData(stationEntity, collisionData);

        //very inportant :(
        eManager.AddComponent<LocalTransform>(stationEntity);
        // Fixed at the world origin; the grid entry below uses the same position.
        eManager.SetComponentData(stationEntity, new LocalTransform {
            Position = (Vector3)Vector3.zero,
            Rotation = quaternion.identity,
            Scale = 1f
        });


        //construct and fill hashgrid entity data
        eManager.AddComponent<HashGridEntity>(stationEntity);
        eManager.SetComponentData(stationEntity, new HashGridEntity
        {
            collisionTagData = collisionData,
            entityType = EntityTypes.Ship,
            Position = (Vector3)Vector3.zero
        });

        StartCoroutine(healLoop());
    }

    private void LateUpdate()
    {
        this.GetHealth();
    }

    IEnumerator healLoop()
    {
        // With MaxHealth 500 and HealTime 240, healspeed is about 2.08 per second and
        // timeBetweenHeals about 0.48 seconds.
        float healspeed = MaxHealth / HealTime;
        float timeBetweenHeals = 1/healspeed;
        // Slow healing adds 1 HP per timed wait; faster healing adds a rounded amount every fixed
        // step instead, which rounds to zero when healspeed times the fixed step is below 0.5.
        if (timeBetweenHeals > Time.fixedDeltaTime * 1.2f)
        {
            // Stops for good on death or deactivation; re-enabling does not restart it.
            while (gameObject.activeInHierarchy && !hasDied)
            {
                this.HealHealth(1);
                yield return new WaitForSeconds(timeBetweenHeals);
            }
        }
        else
        {
            while (gameObject.activeInHierarchy && !hasDied)
            {
                this.HealHealth(Mathf.RoundToInt(healspeed * Time.fixedDeltaTime));
                yield return new WaitForFixedUpdate();
            }
        }
    }

    #region Health functions

    //Call this on late update,
    //This function checks for changes in HP. it fires health change events and death.
    private int GetHealth()
    {

        if (hasDied)
            return 0;

        if(!eManager.Exists(stationEntity))
        {
            Debug.LogWarning("Station Bridge does not have a station entity");
            return 0;
        }

        int health = 0;

        // Health is truncated to an integer, so fractional damage only shows once it crosses a
        // whole point.
        health = (int)eManager.GetComponentData<HealthComponentData>(stationEntity).CurrentHealth;

        if(health != CurrentHealth)
        {
            OnHealthChange?.Invoke(Mathf.Clamp01(health / (float)MaxHealth));
        }

        // Death fires once, only on a change to zero or below, and hasDied blocks all later reads.
        if (health != CurrentHealth && health <= 0) 
        {
            hasDied = true;
            OnDeath.Invoke();
        }

        CurrentHealth = health;

        return health;
    }

    //sets the health
    public void SetHealth(int health)
    {
        if (!eManager.Exists(stationEntity))
        {
            Debug.LogWarning("Player Bridge does not have a player entity");
            return;
        }

        HealthComponentData healthComponentData = eManager.GetComponentData<HealthComponentData>(stationEntity);
        healthComponentData.CurrentHealth = health;

        eManager.SetComponentData(stationEntity, healthComponentData);

        // Updating CurrentHealth here means GetHealth sees no change from this write and does not
        // fire the event a second time; a drop to zero or below fires death here instead.
        bool dies = !hasDied && health != CurrentHealth && health <= 0;
        CurrentHealth = health;
        OnHealthChange?.Invoke(Mathf.Clamp01(health / (float)MaxHealth));
        if (dies)
        {
            hasDied = true;
            OnDeath.Invoke();
        }
    }
    //heals the health
    public void HealHealth(int heal)
    {
        // Capped at MaxHealth so healing never overshoots. GetHealth reads the entity first, so
        // damage that landed since the last LateUpdate is kept.
        SetHealth((int)Mathf.Min(MaxHealth, GetHealth()+heal));
    }
    #endregion
}
