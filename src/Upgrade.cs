/*
 * Serializable data for one upgrade: its type, value and multiplier, drop chance and minimum
 * level. It also lists the upgrade types and weapon types it conflicts with.
 */
using UnityEngine;

[System.Serializable]
public class Upgrade
{
    public string name; 
    public Sprite icon;
    public int id;
    public Type boostType;
    public float value;
    public float multiplier;
    public float dropChance;
    public int minLevel;
    /// <summary>
    /// Upgrade types that are listed as conflicting with this one.
    /// </summary>
    public Type[] conflictUpgrades;
    public Weapon.Type[] conflictWeapon;

    public enum Type
    {
        AttackSpeed,
        ReloadSpeed,
        MaxAmo,
        MissionSpeed,
        Knockback,
        Headshot,
        Stun,
        ExplosionBullet,
        SlowingBullet,
        PiercingBullets,
        MaxShells,
        DoubleDamage,
        InstReload
    }
}
