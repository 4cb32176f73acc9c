/*
 * A serializable ECS health component that stores health, armor and shield as double-precision
 * values.
 */
using System;
using Unity.Entities;

[Serializable]
public struct HealthComponentData : IComponentData
{
    public double CurrentHealth;
    public double MaxHealth;
    public double Armor;
    public double CurrentShield;
    public double MaxShield;
}
