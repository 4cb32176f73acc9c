/*
 * Mirrors the player GameObject into a singleton ECS entity so systems can see and damage it.
 * Awake creates or fetches the entity and adds health, collision tag, transform and spatial hash
 * components. Each Update pushes the GameObject's position and Rigidbody velocity into the entity,
 * then polls the ECS health back, raising health-change and death events when it differs from the
 * cached value. SetHealth writes health the other way and updates the cache so the poll does not
 * repeat its events.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine.Events;

[RequireComponent(typeof(Rigidbody))]
public class PlayerBridge : MonoBehaviour
{
    [Header("Settings")]
    public int MaxHealth = 500;
    [HideInInspector] public int CurrentHealth { get; private set; } = 500;
    public float ColliderRadius = 5f;
    private EntityManager eManager;
    private Entity playerEntity;

    private Rigidbody _rigid;

    [Space(10)]
    [Header("Events")]
    public UnityEvent<float> OnHealthChange = new UnityEvent<float>();
    public UnityEvent OnDeath = new UnityEvent();

    private bool hasDiead = false;

    void Awake()
    {

        eManager = World.DefaultGameObjectInjectionWorld.EntityManager;

        // Get and create if doesn't exist player entity
        ECSUtils.GetOrCreateSingletonEntity<PlayerBridgeComponent>(eManager, out playerEntity);

        // Add Health Data
        eManager.AddComponent<HealthComponentData>(playerEntity);
        // The entity's health starts full at MaxHealth.
        eManager.SetComponentData(playerEntity, new HealthComponentData
        {
            MaxHealth = MaxHealth,
            CurrentHealth = MaxHealth
        });

        eManager.AddComponent<CollisionTagData>(playerEntity);
        CollisionTagData tag = new CollisionTagData { radius = ColliderRadius, entityType = EntityTypes.Ship };
        eManager.SetComponentData(playerEntity, tag);

        eManager.AddComponent<LocalTransform>(playerEntity);
        eManager.AddComponent<HashGridEntity>(playerEntity);
        // The hash grid entry sits at the origin until the first Update supplies the real
        // position.
        eManager.SetComponentData(playerEntity,
            new HashGridEntity { collisionTagData = tag, entityType = EntityTypes.Ship, Position = Vector3.zero });

        _rigid = GetComponent<Rigidbody>();
    }

    void Update()
    {
        SetPos(transform.position);
        GetHealth();
    }

    /// <summary>
    /// Parks the entity at the origin while disabled, since Update no longer runs to move it.
    /// </summary>
    void OnDisable()
    {
        // Reset entity position
        SetPos(Vector3.zero);
    }

    void OnEnable()
    {
        // Re-arms the death event so a re-enabled player can die again.
        hasDiead = false;
    }

    public void SetPos(Vector3 pos)
    {
        if (eManager == null || playerEntity == null) return;
        // Every entity accessor below needs an existing entity, so a missing one is logged and
        // skipped.
        if (!eManager.Exists(playerEntity))
        {
            Debug.LogWarning("Player Bridge does not have a player entity");
            return;
        }

        if (_rigid == null) return;

        // Get bridge
        var component = eManager.GetComponentData<PlayerBridgeComponent>(playerEntity);
        component.position = pos;
        component.velocity = _rigid.velocity;
        eManager.SetComponentData(playerEntity, component);

        //Set Position
        eManager.SetComponentData(playerEntity,
            new LocalTransform { Position = pos, Rotation = quaternion.identity, Scale = 1f });

        //Create Tag
        var tag = new CollisionTagData { radius = ColliderRadius, entityType = EntityTypes.Ship };
        eManager.SetComponentData(playerEntity,
            new HashGridEntity { collisionTagData = tag, entityType = EntityTypes.Ship, Position = pos });
    }


    private int GetHealth()
    {
        // After death the poll stops, so later health changes raise no events until OnEnable or
        // ResetHealth clears the flag.
        if (hasDiead) return 0;
        if (eManager == null || playerEntity == null) return 0;
        if (!eManager.Exists(playerEntity))
        {
            Debug.LogWarning("Player Bridge does not have a player entity");
            return 0;
        }

        int newHealth = 0;
        newHealth = (int)eManager.GetComponentData<HealthComponentData>(playerEntity).CurrentHealth;
        if (newHealth != CurrentHealth)
        {
            // With MaxHealth 500 and a new health of 250 listeners receive 0.5; negative health
            // clamps to 0.
            OnHealthChange?.Invoke(Mathf.Clamp01((float)newHealth / MaxHealth));
        }

        // Death fires only on the frame health changes to zero or below, not again while it stays
        // there.
        if (newHealth != CurrentHealth && newHealth <= 0)
        {
            hasDiead = true;
            OnDeath?.Invoke();
        }

        CurrentHealth = newHealth;


        return newHealth;
    }

    public void SetHealth(int health)
    {
        if (eManager == null || playerEntity == null) return;
        if (!eManager.Exists(playerEntity))
        {
            Debug.LogWarning("Player Bridge does not have a player entity");
            return;
        }

        var healthECS = eManager.GetComponentData<HealthComponentData>(playerEntity);
        healthECS.CurrentHealth = health;
        eManager.SetComponentData(playerEntity, healthECS);
        // CurrentHealth is updated here too, so the next Update sees no change and raises no
        // second event; a drop to zero or below raises death here instead.
        bool dies = !hasDiead && health != CurrentHealth && health <= 0;
        CurrentHealth = health;
        OnHealthChange?.Invoke(Mathf.Clamp01((float)health / MaxHealth));
        if (dies)
        {
            hasDiead = true;
            OnDeath?.Invoke();
        }
    }

    public void DamageHealth(int damage)
    {
        // With CurrentHealth 500 and damage 120 this sets 380 and reports 0.76.
        SetHealth(CurrentHealth - damage);
    }

    public void ResetHealth()
    {
        SetHealth(MaxHealth);
        // Cleared after SetHealth, which sees positive health and raises no death event.
        hasDiead = false;
    }
}
