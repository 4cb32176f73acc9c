using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The menu input actions, in the form the input tool generates: one UI map with the
/// OpenAndCloseMenu action.
/// </summary>
public class UIInputActions
{
    public InputActionAsset asset { get; }

    public UIInputActions()
    {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.AddActionMap("UI").AddAction("OpenAndCloseMenu");
    }

    public void Enable()
    {
        asset.Enable();
    }

    public void Disable()
    {
        asset.Disable();
    }

    public InputAction FindAction(string actionNameOrId)
    {
        return asset.FindAction(actionNameOrId);
    }
}
