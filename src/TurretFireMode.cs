/// <summary>
/// Turret fire modes: Continuous is the sole value and default.
/// </summary>
public enum TurretFireMode
{
    Continuous,
}
