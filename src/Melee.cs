/*
 * Serializable data record for a melee weapon: sprite, ray count and arc, damage, delay, and hit
 * and miss sounds, with no logic.
 */
using UnityEngine;

[System.Serializable]
public class Melee
{
    [Header("Main")]
    public string meleeName = "Melee";
    public Sprite itemSprite;

    [Header("Hit Settings")]
    public int rayAmount = 8;
    public int rayArk = 90;
    public int damage = 15;
    public float delay = 0.5f;
    public AudioClip hitSound;
    public AudioClip missSound;
}
