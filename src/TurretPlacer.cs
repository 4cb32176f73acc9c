/*
 * Lets the player pick a turret type, shows a preview that follows the cursor over the y = 0
 * ground plane, and on confirm writes a spawn request into an ECS singleton. Input callbacks drive
 * it all: selection creates the preview and enables the placement actions, mouse moves and deltas
 * reposition it, and placement checks resources and nearby colliders before setting
 * TurretPlacementData. CancelPlacement destroys the preview objects and disables those actions;
 * lifecycle hooks, the pause check and failed placements all call it.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

[RequireComponent(typeof(LineRenderer))]
public class TurretPlacer : MonoBehaviour
{
    /// <summary>
    /// Maps a building type to its index in the UI turret settings, which is also used as the index
    /// into TurretModelPrefabs and the ECS settings buffer. It is filled in Start.
    /// </summary>
    public Dictionary<BuildingTypes,int> buildingsToIndices = new Dictionary<BuildingTypes,int>();

    [SerializeField] public GameObject[] TurretModelPrefabs;
    [SerializeField] public Material previewMaterial;
    [SerializeField] public GameObject GroundIndicator;

    public int SelectedTurret = 0;

    public UnityEvent OnTurretSelect = new UnityEvent();
    public UnityEvent OnTurretPlace = new UnityEvent();
    public UnityEvent OnNotEnoughMinerals = new UnityEvent();
    public UnityEvent Obstructed = new UnityEvent();

    EntityManager entityManager;
    Entity placementData;

    private Controls inputs;
    private LineRenderer lineRenderer;

    private GameObject previewObject;
    private GameObject groundIndicatorObj;

    bool doOffset = false;
    bool isDisabled = false;
    bool selectedWhileDisabled = false;

    private void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = 2;
        lineRenderer.enabled = false;

        inputs = new Controls();
        inputs.Enable();
        entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

        // Fetches or creates the singleton, then overwrites it with a default value, so spawn
        // starts false and no request is left over from before.
        ECSUtils.GetOrCreateSingletonEntity<TurretPlacementData>(entityManager, out placementData);
        entityManager.SetComponentData(placementData, new TurretPlacementData
            {
            });
        // This handler is subscribed before UpdatePreviewObjPosition on the same action, so
        // cursorPosition is already updated when the preview handler raycasts from it.
        inputs.TurretPlacement.MouseMove.performed += ctx => cursorPosition = ctx.ReadValue<Vector2>();


        // While the toggle is held, horizontal mouse movement no longer moves the preview, and
        // vertical mouse delta raises or lowers it instead.
        inputs.TurretPlacement.ToggleYOffset.started += x => doOffset = true;
        inputs.TurretPlacement.ToggleYOffset.canceled += x => doOffset = false;

        inputs.TurretPlacement.Place.performed += FinalPlacement;
        inputs.TurretPlacement.MouseMove.performed += UpdatePreviewObjPosition;
        inputs.TurretPlacement.MouseDelta.performed += UpdatePreviewObjPositionVertical;
        inputs.TurretPlacement.CanclePlacement.performed += CancelPlacement;
    }
    /// <summary>
    /// Replays a selection made while disabled, so a turret chosen from the UI during that time
    /// gets its preview once input comes back.
    /// </summary>
    public void EnableInputs()
    {
        inputs.Enable();
        isDisabled = false;
        if(selectedWhileDisabled)
            SelectTurret(SelectedTurret);
        
    }

    /// <summary>
    /// The cancel runs before isDisabled is set, and the pending-selection flag is cleared so no
    /// earlier choice is replayed.
    /// </summary>
    public void DisableInputs()
    {
        inputs.Disable();
        CancelPlacement();
        isDisabled = true;
        selectedWhileDisabled = false;
    }

    void Start()
    {
        CancelPlacement();
        TurretEditorSettings[] data = UIDataHolder.GetSingleton().TurretSettings;
        if (data != null)
        {
            for (int i = 0; i < data.Length; ++i)
            {
                // Dictionary.Add throws if two settings share a building type, so each type must
                // appear once.
                buildingsToIndices.Add(data[i].buildingOptionInfo.buildingType, i);
            }
            
        }
        
    }

    void OnDisable()
    {
        CancelPlacement();
        inputs.Disable();
        if (previewObject != null)
        {
            Destroy(previewObject);
        }
        if (groundIndicatorObj != null)
        {
            Destroy(groundIndicatorObj);
        }
    }
    void OnEnable()
    {
        inputs.Enable();
        CancelPlacement();
    }

    /// <summary>
    /// Invalid indices are ignored. When disabled it only records the choice; otherwise it needs a
    /// ground hit under the cursor before it replaces any current preview.
    /// </summary>
    private void SelectTurret(int idx)
    {
        if(!entityManager.Exists(placementData))
        {
            Debug.LogWarning("No singelton for placmentdata");
            return;
        }

        if (idx < 0 || idx >= TurretModelPrefabs.Length)
            return;
        SelectedTurret = idx;

        if (isDisabled)
        {
            OnTurretSelect?.Invoke();
            selectedWhileDisabled = true;
            return;
        }


        //Setup Turret Placement
        if (!TryGetGroundIntersection(out var groundPos))
            return;

        CancelPlacement();
        
        previewObject = Instantiate(TurretModelPrefabs[SelectedTurret]);
        groundIndicatorObj = Instantiate(GroundIndicator);

        previewObject.transform.position = groundPos;
        previewObject.transform.rotation = Quaternion.identity;

        MeshRenderer renderer = previewObject.GetComponentInChildren<MeshRenderer>();
        List<Material> materials = new List<Material>();
        materials.Add(previewMaterial);
        // Replaces the materials of the first child MeshRenderer with the single preview material.
        renderer.SetMaterials(materials);

        // These actions stay disabled outside a placement, so clicks and mouse movement do nothing
        // until a turret is selected.
        inputs.TurretPlacement.Place.Enable();
        inputs.TurretPlacement.MouseMove.Enable();
        inputs.TurretPlacement.MouseDelta.Enable();
        inputs.TurretPlacement.CanclePlacement.Enable();
        lineRenderer.enabled = true;
    }

    public void TrySelectFromUI(BuildingOptionInformation buildingOptionInformation)
    {
        if (!buildingsToIndices.TryGetValue(buildingOptionInformation.buildingType,out var index))
        {
            return;
        }
        SelectTurret(index);
    }

    //--------------------------)--------------------------------------
    // Preview Placement
    //--------------------------)--------------------------------------
    void CancelPlacement(InputAction.CallbackContext context)
    {
        CancelPlacement();
    }

    private void CancelPlacement()
    {
        if (previewObject != null)
        {
            Destroy(previewObject);
            previewObject = null;
        }

        if (groundIndicatorObj != null)
        {
            Destroy(groundIndicatorObj);
            groundIndicatorObj = null;
        }

        inputs.TurretPlacement.Place.Disable();
        inputs.TurretPlacement.MouseMove.Disable();
        inputs.TurretPlacement.MouseDelta.Disable();
        inputs.TurretPlacement.CanclePlacement.Disable();

        yOffset = 0;

        lineRenderer.enabled = false;
    }

    /// <summary>
    /// When the offset toggle is off, the preview follows the ground hit, lifted by yOffset, and
    /// the indicator stays on the ground. The line is redrawn either way to join the two.
    /// </summary>
    private void UpdatePreviewObjPosition(InputAction.CallbackContext context)
    {
        if (!TryGetGroundIntersection(out var pos))
            return;
        if (previewObject == null || groundIndicatorObj == null)
        {
            CancelPlacement();
            return;
        }

        if (!doOffset)
        {
            previewObject.transform.position = pos + new Vector3(0, yOffset, 0);
            groundIndicatorObj.transform.position = new Vector3(pos.x, 0, pos.z);
        }
        lineRenderer.SetPositions(new[] { previewObject.transform.position, groundIndicatorObj.transform.position});
    }
    
    float yOffset = 0;
    /// <summary>
    /// Subtracts the delta's y from the height, so a delta of y = 5 lowers the preview by 5 units.
    /// yOffset keeps the resulting absolute height, which works as an offset only because the
    /// ground hit has y = 0.
    /// </summary>
    private void UpdatePreviewObjPositionVertical(InputAction.CallbackContext context)
    {
        if (previewObject == null || groundIndicatorObj == null)
        {
            CancelPlacement();
            return;
        }
            

        if (doOffset)
        {
            previewObject.transform.position += new Vector3(0,-context.ReadValue<Vector2>().y,0);
            yOffset = previewObject.transform.position.y;
        }
    }

    private Vector2 cursorPosition;

    private void FinalPlacement(InputAction.CallbackContext action)
    {
        if (!TryGetGroundIntersection(out var pos))
            return;
        if (previewObject == null || !entityManager.Exists(placementData))
        {
            CancelPlacement();
            return;
        }

        // Lack of resources or missing singletons cancel the whole placement, unlike an
        // obstruction, which keeps the preview for another try.
        if (!ECSUtils.TryFindSingleton(out Resources.ResourceBank resourceBank) ||
            !ECSUtils.TryFindSingletonBuffer(out DynamicBuffer<TurretSettingsElement> turretSettingsElements) ||
            !Resources.ResourceManagerUtils.CheckCost(ref resourceBank, ref turretSettingsElements[SelectedTurret].costs.Value.resources))
        {
            OnNotEnoughMinerals?.Invoke();
            CancelPlacement();
            return;
        }

        // Obstructed when any collision-tagged entity is closer than its radius plus 3. Radius 2
        // at distance 4 gives 4 < 5, which blocks the placement.
        if (ECSUtils.Any<CollisionTagData>((comp, entity, entityManager) =>
        {
            var pos = entityManager.GetComponentData<Unity.Transforms.LocalTransform>(entity).Position;
            return ((new Vector3(pos.x, pos.y, pos.z) - previewObject.transform.position).magnitude < (comp.radius + 3));
        }))
        {
            Obstructed?.Invoke();
            return;
        }

    // Only a request is written here. TurretSpawner reads the spawn flag, spawns the turret and
    // clears it. The preview stays active, so more turrets can be placed.
    entityManager.SetComponentData(placementData,new TurretPlacementData()
        {
            Posititon = previewObject.transform.position,
            PrefabIndex = SelectedTurret,
            spawn = true
        }
    );
        OnTurretPlace?.Invoke();
    }

    //--------------------------)--------------------------------------
    // Helper Function
    //--------------------------)--------------------------------------
    public bool TryGetGroundIntersection(out Vector3 intersection)
    {
        intersection = Vector3.zero;
        var cam = Camera.main;
        var ray = cam.ScreenPointToRay(new Vector2(cursorPosition.x, cursorPosition.y));
        // A plane with an upward normal at distance 0 is the world y = 0 plane. Raycast fails when
        // the ray is parallel to it or points away from it.
        var ground = new Plane(Vector3.up, 0f);
        if (!ground.Raycast(ray, out var distance))
            return false;

        intersection = ray.direction.normalized * distance + ray.origin;

        return true;
    }

    void Update()
    {
        // Cancels again on every frame while paused, so no preview or placement input outlives the
        // pause.
        if (GameStateMgmtScript.GetSingleton().gamePaused)
        {
            CancelPlacement();
        }
    }
}
