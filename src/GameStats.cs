/*
 * Unsigned 64-bit counters for waves, kills, turrets, buildings and bullets, held in one ECS
 * component.
 */
using Unity.Entities;
public struct GameStats : IComponentData
{
    public ulong Wave;
    public ulong EnemyKills;
    public ulong TurretsAlive;
    public ulong TurretsLost;
    public ulong TurretsPlaced;
    public ulong BuildingsAlive;
    public ulong BuildingsLost;
    public ulong BulletsFired;
    public ulong BulletsHit;
}
