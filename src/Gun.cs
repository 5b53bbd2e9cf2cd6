/*
 * Serializable data record for one firearm: display sprites, a fire mode, shot values such as
 * bullet count, burst count, damage, velocity, spread and several fire-rate fields, audio clips,
 * bullet, muzzle, clip and casing prefabs, and reload settings. It holds no logic. Because it is
 * marked Serializable, Unity shows and saves its fields inline wherever a component declares a Gun
 * field, and other code reads them.
 */
using UnityEngine;

[System.Serializable]
public class Gun
{
    [Header("Main")]
    public string gunName = "Gun";
    public GunType type = GunType.SemiAutomatic;
    public Sprite itemSprite;
    public Sprite ammoSprite;
    public Sprite clipSprite;

    [Header("Shot Settings")]
    public int bulletAmount = 1;
    public int burstAmount = 1;
    public int damage = 15;
    public int bulletVelocity = 25000;
    public float spread = 0.01f;
    public float spreadPerShot = 1.25f;
    public float fireRate = 10f;
    public float maxFireRate = 10f;
    public float fireRateSpeed = 0.1f;
    public float volume = 1f;
    public float currentFireRate = 10f;
    public bool laserSight;
    public float continueChance;
    public float maxContinues;
    public bool adaptiveFireRate;
    public AudioClip shotSound;
    public AudioClip noAmmoSound;
    public GameObject bulletPrefab;
    public GameObject muzzleFlashPrefab;
    
    [Header("Reload Settings")]
    public bool reloadPerBullet;
    public int ammoPerClip = 16;
    public float reloadTime = 2f;
    public AudioClip reloadSound;
    public AudioClip startReloadSound;
    public AudioClip endReloadSound;
    public GameObject clipPrefab;
    public GameObject bulletCasingPrefab;

    public enum GunType
    {
        SemiAutomatic,
        Automatic
    }
}
