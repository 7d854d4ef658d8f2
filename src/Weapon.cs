/*
 * Serializable data for one weapon: its icons, model, flash effects and sounds, plus type, ammo
 * capacity, drop chance, animation type and minimum level. It also holds a list of the upgrades
 * attached to it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Weapon
{
    public string name;
    public Sprite icon;
    public int id;
    public Sprite bulletIcon;
    public Sprite bulletCaseIcon;
    public GameObject weaponModel;
    public GameObject flash;
    public GameObject doubleFlash;
    public AudioClip shotAudio;
    public AudioClip reloadAudio;
    public Type type;
    public int maxAmo;
    public float dropChance;
    public int animType;
    public int minLevel;
    /// <summary>
    /// Starts as an empty list, so it is never null on a new instance.
    /// </summary>
    public List<Upgrade> upgrades = new List<Upgrade>();

    public enum Type
    {
        Pistol,
        Shotgun,
        Machinegun
    }
}
