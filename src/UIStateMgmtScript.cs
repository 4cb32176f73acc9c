/*
 * Keeps UI input and cursor state in a singleton. Callers store their preferred cursor visibility
 * and lock mode through SetCursor. While menu mode is on, the cursor is forced visible and
 * unlocked, and the stored preference is reapplied when menu mode ends. The input action set is
 * created and enabled in Awake and disabled in OnDestroy.
 */
using Resources;
using UnityEngine;
using UnityEngine.Serialization;

public class UIStateMgmtScript: MonoBehaviour
{
    static UIStateMgmtScript _singleton;

    public UIInputActions userActions { get; private set; }

    public bool inMenu { get; private set; }
    bool _showCursor;
    /// <summary>
    /// With these defaults the cursor is locked and hidden until SetCursor is called.
    /// </summary>
    CursorLockMode _cursorLockMode = CursorLockMode.Locked;

    private void OnDestroy()
    {
        userActions.Disable();
    }
    
    public void SetCursor(bool visible, CursorLockMode mode)
    {
        _showCursor = visible;
        _cursorLockMode = mode;
        
        if (!inMenu)
            ApplyCursorSettings();
    }
    
    void ApplyCursorSettings()
    {
        Cursor.lockState = _cursorLockMode;
        Cursor.visible = _showCursor;
    }

    public void ToggleMenuMode(bool inMenu)
    {
        this.inMenu = inMenu;
        if (inMenu)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            ApplyCursorSettings();
        }
    }

    public static UIStateMgmtScript GetSingleton()
    {
        if (_singleton != null)
            return _singleton;

        var go = new GameObject();
        _singleton = go.AddComponent<UIStateMgmtScript>();
        DontDestroyOnLoad(_singleton.gameObject);

        return _singleton;
    }

    private void Awake()
    {
        if (_singleton != null)
        {
            Destroy(this);
        }
        else
        {
            _singleton = this;
        }

        if (userActions == null)
        {
            userActions = new UIInputActions();
        }
        
        userActions.Enable();
        
        // _singleton is already set at this point, so this call returns an existing instance
        // without creating one.
        GetSingleton();
    }
}
