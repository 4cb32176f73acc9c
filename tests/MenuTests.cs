/*
 * Exercises the menus through clicks and key presses: the main menu panels and quit, the in-game
 * pause, the game over scene and settings read from PlayerPrefs.txt in the working directory.
 * Scene loads run at the end of a frame, so each click that loads a scene is followed by one frame
 * before the active scene's name is read.
 */
using System.IO;
using Spaceshooter;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Jobs 1 to 4: the menus, the pause, the game over screen and the saved settings.</summary>
public class MenuTests
{
    [Fact]
    public void MainMenuOpensAndClosesPanelsStartsTheGameAndQuits()
    {
        Play.MainMenu();
        Play.Do("click SettingsButton");
        Assert.NotNull(Play.Obj("SettingsPanel"));
        Play.Do("click CloseSettingsButton");
        Assert.Null(Play.Obj("SettingsPanel"));
        Play.Do("click InstructionsButton");
        Assert.NotNull(Play.Obj("InstructionsPanel"));
        // The OpenAndCloseMenu key closes an open instructions panel, just as its close button
        // does.
        Play.Do("press OpenAndCloseMenu", "release OpenAndCloseMenu");
        Assert.Null(Play.Obj("InstructionsPanel"));
        Play.Do("click InstructionsButton", "click CloseInstructionsButton");
        Assert.Null(Play.Obj("InstructionsPanel"));

        // EndGameButton only sets QuitRequested. The menu stays in place, so MainMenuButton can
        // still be clicked and loads CombinedTest on the next frame.
        Play.Do("click EndGameButton");
        Assert.True(EngineHost.QuitRequested);
        Play.Do("click MainMenuButton", "frames 1");
        Assert.Equal("CombinedTest", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void PauseStopsTimeFreesTheCursorAndLeadsBackToTheMainMenu()
    {
        Play.Game();
        var ship = Play.Get<SpacePlaneController>().transform;
        // Pausing sets timeScale to 0 and frees and shows the cursor. The ship's position,
        // compared exactly, must not change at all over 30 frames.
        Play.Do("press OpenAndCloseMenu", "release OpenAndCloseMenu");
        Assert.NotNull(Play.Obj("PauseCanvas"));
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        var position = ship.position;
        Play.Do("frames 30");
        Assert.Equal(position, ship.position);

        Play.Do("click SettingsButton");
        Assert.NotNull(Play.Obj("SettingsPanel"));
        Play.Do("click CloseSettingsButton");
        Assert.Null(Play.Obj("SettingsPanel"));

        // Closing the pause menu restores timeScale 1 and relocks the cursor, and the ship moves
        // again.
        Play.Do("press OpenAndCloseMenu", "release OpenAndCloseMenu", "frames 30");
        Assert.Null(Play.Obj("PauseCanvas"));
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.NotEqual(position, ship.position);

        // Leaving through the pause menu must still reset timeScale to 1 and gamePaused to false,
        // so the pause does not carry over into MainMenuScene.
        Play.Do("press OpenAndCloseMenu", "release OpenAndCloseMenu", "click EndGameButton");
        Assert.True(EngineHost.QuitRequested);
        Play.Do("click MainMenuButton", "frames 1");
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);
        Assert.Equal(1, Time.timeScale);
        Assert.False(GameStateMgmtScript.GetSingleton().gamePaused);
    }

    [Fact]
    public void GameOverScreenRetriesGoesToTheMenuAndQuits()
    {
        Play.Game();
        // Build index 3 is loaded directly. The next assert shows it is GameOverScene, and each of
        // its three buttons is then tried from a fresh load.
        SceneManager.LoadScene(3);
        Play.Do("frames 1");
        Assert.Equal("GameOverScene", SceneManager.GetActiveScene().name);
        Assert.True(Cursor.visible);
        Play.Do("click RetryButton", "frames 1");
        Assert.Equal("CombinedTest", SceneManager.GetActiveScene().name);

        SceneManager.LoadScene(3);
        Play.Do("frames 1", "click MainMenuButton", "frames 1");
        Assert.Equal("MainMenuScene", SceneManager.GetActiveScene().name);

        SceneManager.LoadScene(3);
        Play.Do("frames 1", "click QuitGameButton");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void SavedSettingsReachTheMixerAndTheMouseSensitivity()
    {
        // Writes the file read at startup with two volumes and a sensitivity of 3. UIVolume is
        // left out on purpose.
        File.WriteAllText("PlayerPrefs.txt", "MasterVolume=-20\nEnemiesVolume=-5\nMouseSensitivity=3\n");
        try
        {
            Play.MainMenu();
            Assert.True(Scenes.Mixer.GetFloat("MasterVolume", out var master));
            Assert.Equal(-20, master);
            Assert.True(Scenes.Mixer.GetFloat("EnemiesVolume", out var enemies));
            Assert.Equal(-5, enemies);
            // A key missing from the file leaves that mixer parameter unset, so GetFloat returns
            // false.
            Assert.False(Scenes.Mixer.GetFloat("UIVolume", out _));
            Play.Do("click MainMenuButton", "frames 1");
            Assert.Equal(3, Play.Get<SpacePlaneInput>().mouseSense);
        }
        finally
        {
            // Deleting the file in finally keeps the settings from reaching later tests even when
            // an assert fails. Without the file, the game's mouseSense is 1.
            File.Delete("PlayerPrefs.txt");
        }
        Play.Game();
        Assert.Equal(1, Play.Get<SpacePlaneInput>().mouseSense);
    }
}
