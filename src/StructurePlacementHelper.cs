using Unity.Entities;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Places the building chosen in the build menu on an asteroid. While a building is chosen, each
/// frame sends the ray from the main camera through the mouse into AsteroidInteractionSystem's
/// bridge; the place input asks BuildingSpawnerSystem for the building on the mounting point the
/// simulation found. Cancel or pause drops the choice.
/// </summary>
public class StructurePlacementHelper : MonoBehaviour
{
    private BuildingOptionInformation selectedBuilding;
    private Controls inputs;
    private EntityManager entityManager;
    private SystemHandle interactionSystem;

    void Awake()
    {
        inputs = new Controls();
        inputs.TurretPlacement.Place.performed += _ => RequestPlacement();
        inputs.TurretPlacement.CanclePlacement.performed += _ => CancelPlacement();

        var world = World.DefaultGameObjectInjectionWorld;
        entityManager = world.EntityManager;
        interactionSystem = world.Unmanaged.GetExistingUnmanagedSystem<AsteroidInteractionSystem>();
    }

    /// <summary>
    /// Callback of the building tabs: the option waits for a click on an asteroid.
    /// </summary>
    public void SelectBuilding(BuildingOptionInformation buildingOptionInformation)
    {
        selectedBuilding = buildingOptionInformation;
        inputs.TurretPlacement.Place.Enable();
        inputs.TurretPlacement.CanclePlacement.Enable();
    }

    public void CancelPlacement()
    {
        selectedBuilding = null;
        inputs.Disable();
    }

    void OnDisable()
    {
        CancelPlacement();
    }

    void Update()
    {
        if (GameStateMgmtScript.GetSingleton().gamePaused)
            CancelPlacement();
        if (selectedBuilding == null)
            return;

        var ray = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
        var bridge = entityManager.GetComponentData<AsteroidInteractionBridge>(interactionSystem);
        bridge.rayOrigin = ray.origin;
        bridge.rayDir = ray.direction;
        bridge.HasNewInteraction = true;
        entityManager.SetComponentData(interactionSystem, bridge);
    }

    /// <summary>
    /// Asks for the spawn only on a found, free mounting point and while the bank covers the cost;
    /// a short bank drops the choice.
    /// </summary>
    void RequestPlacement()
    {
        var bridge = entityManager.GetComponentData<AsteroidInteractionBridge>(interactionSystem);
        if (selectedBuilding == null || !bridge.FoundAstroid || bridge.spawnInfo.mountingPointData.filled)
            return;
        if (!ECSUtils.TryFindSingleton(out Resources.ResourceBank bank) ||
            !Resources.ResourceManagerUtils.CheckCost(ref bank, ref selectedBuilding.costs))
        {
            CancelPlacement();
            return;
        }
        bridge.spawnInfo.SpawnBuilding = true;
        bridge.spawnInfo.BuildingType = selectedBuilding.buildingType;
        bridge.spawnInfo.buildingClassType = selectedBuilding.buildingClassType;
        entityManager.SetComponentData(interactionSystem, bridge);
    }
}
