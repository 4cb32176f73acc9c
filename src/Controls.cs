/*
 * Builds the game's input actions in code instead of from an asset file: one InputActionAsset with
 * four action maps, three of them wrapped in nested classes. Each wrapper's constructor adds its
 * actions to the map it is handed and keeps the returned InputAction objects as properties. Enable
 * and Disable act on the whole asset, so they switch every map at once; StructurePlacementHelper
 * enables single TurretPlacement actions but clears them through the asset-wide Disable.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, in the form the input tool generates: one wrapper per action map. The
/// SpacePlane map holds the Thrust, Rotation and Shoot actions that SpacePlaneInput finds by name in
/// the asset.
/// </summary>
public class Controls
{
    /// <summary>
    /// Created anew in every constructor, so each Controls instance owns a separate asset, and
    /// enabling one instance leaves the actions of another untouched.
    /// </summary>
    public InputActionAsset asset { get; }
    public TempShootActions TempShoot { get; }
    public CameraControllsActions CameraControlls { get; }
    public TurretPlacementActions TurretPlacement { get; }

    public Controls()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        // No property keeps this map or its actions, so callers must look them up in the asset by
        // these exact names.
        var spacePlane = asset.AddActionMap("SpacePlane");
        spacePlane.AddAction("Thrust");
        spacePlane.AddAction("Rotation");
        spacePlane.AddAction("Shoot");
        // MouseDelta is added both here in CameraControlls and in TurretPlacement; the two are
        // separate actions in separate maps, so enabling one does not enable the other.
        TempShoot = new TempShootActions(asset.AddActionMap("TempShoot"));
        CameraControlls = new CameraControllsActions(asset.AddActionMap("CameraControlls"));
        TurretPlacement = new TurretPlacementActions(asset.AddActionMap("TurretPlacement"));
    }

    /// <summary>
    /// Enables every action of all four maps, including actions that were never enabled one by one.
    /// </summary>
    public void Enable()
    {
        asset.Enable();
    }

    /// <summary>
    /// Disables every action of all four maps, which also undoes any single-action Enable such as
    /// the ones in StructurePlacementHelper.SelectBuilding.
    /// </summary>
    public void Disable()
    {
        asset.Disable();
    }

    public class TempShootActions
    {
        public InputAction Shoot { get; }

        public TempShootActions(InputActionMap map)
        {
            Shoot = map.AddAction("Shoot");
        }
    }

    public class CameraControllsActions
    {
        public InputAction MouseScrolle { get; }
        public InputAction PanCamera { get; }
        public InputAction MouseDelta { get; }
        public InputAction MoveCamera { get; }

        public CameraControllsActions(InputActionMap map)
        {
            MouseScrolle = map.AddAction("MouseScrolle");
            PanCamera = map.AddAction("PanCamera");
            MouseDelta = map.AddAction("MouseDelta");
            MoveCamera = map.AddAction("MoveCamera");
        }
    }

    public class TurretPlacementActions
    {
        public InputAction MouseMove { get; }
        public InputAction ToggleYOffset { get; }
        public InputAction Place { get; }
        public InputAction MouseDelta { get; }
        public InputAction CanclePlacement { get; }

        public TurretPlacementActions(InputActionMap map)
        {
            MouseMove = map.AddAction("MouseMove");
            ToggleYOffset = map.AddAction("ToggleYOffset");
            Place = map.AddAction("Place");
            MouseDelta = map.AddAction("MouseDelta");
            CanclePlacement = map.AddAction("CanclePlacement");
        }
    }
}
