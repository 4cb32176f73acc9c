/*
 * Enumerates three control modes; Direct, value zero, is the default.
 */
namespace Spaceshooter
{
    public enum ControlModes
    {
        Direct,
        TurnTowards,
        VirtualJoystick,
    }
}
