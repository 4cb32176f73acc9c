/*
 * Opens and closes the pause menu when the "OpenAndCloseMenu" input action fires. It takes the
 * action map from the UI state singleton and, on destroy, unsubscribes and disables it.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class GameSceneToggleMenuScript : MonoBehaviour
{
    [Header("References")]
    public GamePausedUIDocScript gamePausedCanvas;
    
    private GameStateMgmtScript gameMgmt;
    private UIStateMgmtScript uiMgmt;
    private UIInputActions userActions;
    private InputAction toggleMenuAction;
    
    private void Start()
    {
        gameMgmt = GameStateMgmtScript.GetSingleton();
        uiMgmt = UIStateMgmtScript.GetSingleton();
        userActions = uiMgmt.userActions;
        userActions.Enable();

        toggleMenuAction = userActions.FindAction("OpenAndCloseMenu");
        toggleMenuAction.performed += HandleToggleAction;
    }

    void OnDestroy()
    {
        toggleMenuAction.performed -= HandleToggleAction;
        userActions.Disable();
    }

    private void HandleToggleAction(InputAction.CallbackContext context)
    {
        ToggleMenu();
    }
    
    private void ToggleMenu()
    {
        // The pause canvas's current visibility sets the direction: if hidden, show it and enter
        // menu mode; if shown, hide it and leave menu mode. TogglePauseGame then flips the pause
        // state, which stays in step with the canvas only if both start out matching.
        bool shouldEnable = !gamePausedCanvas.gameObject.activeInHierarchy;
        UIStateMgmtScript.GetSingleton().ToggleMenuMode(shouldEnable);
        gamePausedCanvas.gameObject.SetActive(shouldEnable);
        
        gameMgmt.TogglePauseGame();
    }
}
