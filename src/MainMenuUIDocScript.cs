/*
 * Main menu with buttons to start the game scene, quit, and open an instructions panel or a
 * settings panel. Buttons not assigned in the inspector are found by GameObject name in Awake, and
 * each panel's close button is found when that panel first opens. Start wires the buttons and
 * subscribes to the "OpenAndCloseMenu" action so one key closes both panels. Enabling the menu
 * enters menu mode, and OnDestroy unsubscribes and disables the action map.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;


public class MainMenuUiDocScript : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Button startGameBtn;
    [SerializeField] private Button instructionsBtn;
    [SerializeField] private Button settingsBtn;
    [SerializeField] private Button exitBtn;
    [SerializeField] private Button closeInstructionsBtn;
    [SerializeField] private Button closeSettingsBtn;
    
    [SerializeField] private GameObject instructionsContainerImg;
    [SerializeField] private GameObject settingsContainerImg;
    
    private UIInputActions userActions;
    private InputAction toggleMenuAction;
    
    void Awake()
    {
        // The start button falls back to the object named "MainMenuButton" and the exit button to
        // "EndGameButton". If a name is not found, GetComponent is called on null and throws.
        if (startGameBtn == null)
        {
            startGameBtn = GameObject.Find("MainMenuButton").GetComponent<Button>();
        }
        if (exitBtn == null)
        {
            exitBtn = GameObject.Find("EndGameButton").GetComponent<Button>();
        }
        if (instructionsBtn == null)
        {
            instructionsBtn = GameObject.Find("InstructionsButton").GetComponent<Button>();
        }
        if (settingsBtn == null)
        {
            settingsBtn = GameObject.Find("SettingsButton").GetComponent<Button>();
        }
    }

    void Start()
    {
        startGameBtn.onClick.AddListener(onClickStartGameBtn);
        exitBtn.onClick.AddListener(onClickExitBtn);
        instructionsBtn.onClick.AddListener(onClickInstructionsBtn);
        settingsBtn.onClick.AddListener(onClickSettingsBtn);
        
        // The action map is shared through the UI state singleton. Enabling it here lets the menu
        // key work in this scene.
        userActions = UIStateMgmtScript.GetSingleton().userActions;
        userActions.Enable();
        toggleMenuAction = userActions.FindAction("OpenAndCloseMenu");
        toggleMenuAction.performed += handleCloseModals;
    }

    private void OnDestroy()
    {
        // Both fields are set only in Start, so they are still null if the object is destroyed
        // before Start runs.
        if (toggleMenuAction != null)
        {
            toggleMenuAction.performed -= handleCloseModals;
        }
        
        if (userActions != null)
        {
            userActions.Disable();
        }
    }

    /// <summary>
    /// The menu key only closes panels; it never opens either one.
    /// </summary>
    private void handleCloseModals(InputAction.CallbackContext context)
    {
        closeInstructions();
        closeSettings();
    }
    
    /// <summary>
    /// Hides only a panel that is visible in the hierarchy. A panel whose parent is inactive counts
    /// as not visible and is left alone.
    /// </summary>
    private void closeInstructions()
    {
        if (instructionsContainerImg.activeInHierarchy)
        {
            instructionsContainerImg.SetActive(false);
        }
    }
    
    private void closeSettings()
    {
        if (settingsContainerImg.activeInHierarchy)
        {
            settingsContainerImg.SetActive(false);
        }
    }

    private void OnEnable()
    {
        UIStateMgmtScript.GetSingleton().ToggleMenuMode(true);
    }

    /// <summary>
    /// Loads the gameplay scene "CombinedTest", which replaces the menu scene.
    /// </summary>
    void onClickStartGameBtn()
    {
        SceneManager.LoadScene("CombinedTest");
    }
    
    void onClickInstructionsBtn()
    {
        // The panel is activated before the lookup because GameObject.Find only returns active
        // objects, so a close button inside an inactive panel could not be found.
        instructionsContainerImg.SetActive(true);
        
        if (closeInstructionsBtn == null)
        {
            closeInstructionsBtn = GameObject.Find("CloseInstructionsButton").GetComponent<Button>();
        }
        
        closeInstructionsBtn.onClick.AddListener(closeInstructions);
    }
    
    void onClickSettingsBtn()
    {
        settingsContainerImg.SetActive(true);
        
        // The close-settings button is looked up when the field is not set, and wired once.
        if (closeSettingsBtn == null)
        {
            closeSettingsBtn = GameObject.Find("CloseSettingsButton").GetComponent<Button>();
        }
        closeSettingsBtn.onClick.RemoveListener(closeSettings);
        closeSettingsBtn.onClick.AddListener(closeSettings);
    }
    
    void onClickExitBtn()
    {
        Application.Quit();
    }
}
