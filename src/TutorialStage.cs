/// <summary>
/// Tutorial stages numbered zero upward, from WASD through to BuildMode.
/// </summary>
public enum TutorialStage
{
    WASD,
    Mouse,
    M1,
    DefeatEnemy,
    BuildMode,
}
