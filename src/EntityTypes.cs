/// <summary>
/// Entity categories; DEFAULT is zero, so an unset EntityTypes field reads as DEFAULT.
/// </summary>
public enum EntityTypes
{
    DEFAULT,
    Bullet,
    Ship,
    Enemy,
    EnemyBullet,
    Turret,
    World,
    Explosion,
    Building,
    PlayerBullet
}
