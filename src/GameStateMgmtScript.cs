/*
 * Holds game-wide state as a singleton: a pause flag that drives Time.timeScale, a running points
 * total, and a call that loads the game-over scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStateMgmtScript : MonoBehaviour
{
    static GameStateMgmtScript _singleton;

    public bool gamePaused { get; private set; }
    
    public int pointsEarned { get; private set; }
    public void IncreasePoints(int points)
    {
        this.pointsEarned += points;
    }

    public void TogglePauseGame()
    {
        bool pause = !gamePaused; 
        SetPaused(pause);
    }

    public void SetPaused(bool paused)
    {
        gamePaused = paused;
        // A scale of 0 stops time-scaled values such as Time.deltaTime. The setting is global and
        // persists across scene loads.
        Time.timeScale = gamePaused ? 0 : 1;
    }
    

    public void EndGame()
    {
        SceneManager.LoadScene("GameOverScene");
    }

    public static GameStateMgmtScript GetSingleton()
    {
        var frame = new System.Diagnostics.StackTrace().GetFrame(1);

        if (frame.GetMethod().Name == "Awake")
            Debug.LogWarning("Do not call GetSingleton in Awake!");

        if (_singleton != null)
            return _singleton;

        var go = new GameObject();
        _singleton = go.AddComponent<GameStateMgmtScript>();
        // Only an instance created here survives EndGame's scene load, carrying pointsEarned with
        // it.
        DontDestroyOnLoad(_singleton.gameObject);

        return _singleton;
    }
    
    private void Awake()
    {
        if (_singleton != null)
        {
            Destroy(this);
            return;
        }
        else
        {
            _singleton = this;
        }
    }
}
