/*
 * Pause menu with buttons to go to the main menu, quit, or open a settings panel. Each time the
 * menu is enabled, the settings panel is closed and the UI switches to menu mode, so it reopens on
 * the main pause view. Buttons not assigned in the inspector are found by name in Awake, except
 * the close-settings button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GamePausedUIDocScript : MonoBehaviour
{
    [SerializeField] private Button mainMenuBtn;
    [SerializeField] private Button endGameBtn;
    [SerializeField] private Button settingsBtn;
    [SerializeField] private Button closeSettingsBtn;

    /// <summary>
    /// Has no fallback lookup, so it must be assigned in the inspector; closeSettings,
    /// onClickSettingsBtn and OnEnable read it directly.
    /// </summary>
    [SerializeField] private GameObject settingsContainerImg;

    void Awake()
    {
        if (mainMenuBtn == null)
        {
            mainMenuBtn = GameObject.Find("MainMenuButton").GetComponent<Button>();
        }
        if (endGameBtn == null)
        {
            endGameBtn = GameObject.Find("EndGameButton").GetComponent<Button>();
        }
        if (settingsBtn == null)
        {
            settingsBtn = GameObject.Find("SettingsButton").GetComponent<Button>();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        mainMenuBtn.onClick.AddListener(onClickMainMenuBtn);
        endGameBtn.onClick.AddListener(onClickEndGameBtn);
        settingsBtn.onClick.AddListener(onClickSettingsBtn);
    }
    
    /// <summary>
    /// Hides the panel only while it is visible in the hierarchy and otherwise leaves it as it is.
    /// </summary>
    private void closeSettings()
    {
        if (settingsContainerImg.activeInHierarchy)
        {
            settingsContainerImg.SetActive(false);
        }
    }
    
    /// <summary>
    /// Opens the settings panel. The close button is looked up when the field is not assigned, and
    /// wired once.
    /// </summary>
    public void onClickSettingsBtn()
    {
        settingsContainerImg.SetActive(true);

        if (closeSettingsBtn == null)
        {
            closeSettingsBtn = GameObject.Find("CloseSettingsButton").GetComponent<Button>();
        }
        closeSettingsBtn.onClick.RemoveListener(closeSettings);
        closeSettingsBtn.onClick.AddListener(closeSettings);
    }
    
    private void OnEnable()
    {
        closeSettings();
        UIStateMgmtScript.GetSingleton().ToggleMenuMode(true);
    }

    public void onClickMainMenuBtn()
    {
        // Unpauses through the game state singleton before switching scenes, so leaving from the
        // pause menu does not leave the game state marked as paused.
        GameStateMgmtScript.GetSingleton().SetPaused(false);
        SceneManager.LoadScene("MainMenuScene");
    }
    
    public void onClickEndGameBtn()
    {
        Application.Quit();
    }
}
