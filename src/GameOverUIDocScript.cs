/*
 * Game-over screen whose three buttons load the main menu scene, reload the "CombinedTest" scene
 * or quit the application. Enabling it switches the UI state into menu mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameOverUiDocScript : MonoBehaviour
{
    [SerializeField] private Button mainMenuBtn;
    [SerializeField] private Button retryBtn;
    [SerializeField] private Button quitGameBtn;
    
    void Awake()
    {
        // Buttons not assigned in the inspector are found by GameObject name. If no object has
        // that name, Find returns null and the GetComponent call throws.
        if (mainMenuBtn == null)
        {
            mainMenuBtn = GameObject.Find("MainMenuButton").GetComponent<Button>();
        }
        if (retryBtn == null)
        {
            retryBtn = GameObject.Find("RetryButton").GetComponent<Button>();
        }
        if (quitGameBtn == null)
        {
            quitGameBtn = GameObject.Find("QuitGameButton").GetComponent<Button>();
        }
    }
    
    private void OnEnable()
    {
        UIStateMgmtScript.GetSingleton().ToggleMenuMode(true);
    }

    // Start is called before the first frame update
    void Start()
    {
        mainMenuBtn.onClick.AddListener(onClickMainMenuBtn);
        retryBtn.onClick.AddListener(onClickRetryBtn);
        quitGameBtn.onClick.AddListener(onClickQuitGameBtn);
    }

    void onClickMainMenuBtn()
    {
        SceneManager.LoadScene("MainMenuScene");
    }
    
    /// <summary>
    /// Retry loads the "CombinedTest" scene anew instead of restoring the current state.
    /// </summary>
    public void onClickRetryBtn()
    {
        SceneManager.LoadScene("CombinedTest");
    }
    
    public void onClickQuitGameBtn()
    {
        Application.Quit();
    }
}
