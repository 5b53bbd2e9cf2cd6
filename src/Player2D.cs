/*
 * Runs a side-view player character each frame. It reads input to aim and fire the current gun,
 * reload, swing a melee weapon, carry and throw objects, and use nearby items, doors,
 * interactables and notes. The trigger callbacks fill the pickups, interactions and notes lists
 * and the openableDoor and throwable slots, and Update's "Use" branch drains them in a fixed
 * priority order. Health, keys, ammo and owned gear live in GameManager.control.playerData, while
 * gun and melee hold the definitions picked by the stored ids. One shared delay timestamp gates
 * most actions, so use, healing, firing, melee and reloading hold each other back.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Besides the Animator, Awake collects every AudioSource and addresses them by index: 0 for item,
/// reload and melee sounds, 1 for footsteps and 2 for gunshots. At least three sources must be on
/// the object.
/// </summary>
[RequireComponent(typeof(Animator))]
public class Player2D : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Declared with new because the name hides the inherited Component.animation member. It is
    /// assigned in Awake and drives the Holding, Heavy, Aiming, Equipped, Gun, Fire, Use and Hit
    /// parameters.
    /// </summary>
    private new Animator animation;
    
    [Header("Prefabs")]
    public GameObject soundArea;
    public GameObject laserPrefab;
    public GameObject shotLaserPrefab;
    public GameObject hitPrefab;
    public GameObject textPrefab;
    public GameObject enemyHitPrefab;
    public GameObject enemyHeadshotPrefab;
    
    [Header("Gun And Item Information")]
    private LineRenderer laser;
    public Gun gun;
    public Melee melee;
    public float aimOffsetY;
    public Transform shot;
    public LayerMask layerMask;
    /// <summary>
    /// Recoil angle in degrees that Aim adds to the arm rotation. Fire raises it, and Update pulls
    /// it back toward zero at 100 degrees per second.
    /// </summary>
    public float shotOffset;
    public bool aiming;
    /// <summary>
    /// Shots left in the current burst. A trigger press sets it to gun.burstAmount, and one shot,
    /// or one empty click, is taken each time burstDelay passes.
    /// </summary>
    private int burstAmount;
    /// <summary>
    /// Scales the mouse position only in the Debug.DrawLine call in Aim. The real aim direction
    /// ignores it.
    /// </summary>
    public float mouseMultiplier = 1;
    
    [Header("Item Information")]
    public Transform arms;
    /// <summary>
    /// Indexed by item id: 0 is the candle, 1 the gun and 2 the medkit, matching the ownership
    /// checks in Equip.
    /// </summary>
    public Transform[] items;
    /// <summary>
    /// Index into items of what is held, or -1 for nothing. Equip is the only method here that
    /// changes it.
    /// </summary>
    public int equipped;
    /// <summary>
    /// Arm rotation from the previous aiming frame. The Slerp in Aim starts from it, so the arm
    /// eases toward the cursor.
    /// </summary>
    private Quaternion lastRot = Quaternion.identity;
    
    
    [Header("Interaction Information")]
    public List<Item> pickups;
    public List<Interactable> interactions;
    public List<Note> notes;

    /// <summary>
    /// heldThrowable is the object being carried, and throwable is the one currently in reach. Each
    /// holds at most one object.
    /// </summary>
    public Throwable heldThrowable;
    public Throwable throwable;
    public Door openableDoor;
    /// <summary>
    /// Time.time after which the next action is allowed. Use, door bumps, healing, firing, melee
    /// and reload all read and push it.
    /// </summary>
    public float delay;
    /// <summary>
    /// Time.time after which the next shot of a burst may fire. It is spaced by 1/currentFireRate.
    /// </summary>
    public float burstDelay;

    [Header("Sound Settings")]
    private AudioSource[] audioSources;
    public AudioClip[] itemSounds;
    public AudioClip[] noteSounds;
    public AudioClip[] dialogSounds;
    public AudioClip[] footstepSounds;
    #endregion
    
    private void Awake()
    {
        // The sources come back in their order on the GameObject, which fixes which source gets
        // index 0, 1 and 2.
        audioSources = GetComponents<AudioSource>();
        animation = GetComponent<Animator>();
    }

    private void Start()
    {
        // Registers this object as the player, so GameManager.control must exist before Start
        // runs.
        GameManager.control.player = gameObject;
        // When a save is being loaded, the stored position replaces the scene placement.
        if (GameManager.control.loading)
        {
            transform.position = GameManager.control.playerPos;
        }

        // A negative id means no gun or no melee weapon is owned, so the field keeps its Inspector
        // value.
        if (GameManager.control.playerData.gun >= 0)
        {
            gun = GameManager.control.guns[GameManager.control.playerData.gun];
        }
        if (GameManager.control.playerData.melee >= 0)
        {
            melee = GameManager.control.melees[GameManager.control.playerData.melee];
        }
    }

    private void Update()
    {
        // A time scale of zero is treated as paused, so no input, recoil recovery or use is
        // handled.
        if (Time.timeScale == 0)
        {
            return;
        }
        // UpdateStand and UpdateCrawl are mutually exclusive each frame. Crawling disables aiming,
        // firing and item switching entirely.
        if (!GetComponent<CharacterController2D>().crawling)
        {
            UpdateStand();
        }
        else
        {
            UpdateCrawl();
        }

        // Recoil recovery begins a tenth of a shot interval before the cooldown ends. For example,
        // at fireRate 10 that is 0.01 s early, and 15 degrees of offset then takes 0.15 s to
        // drain. The second branch raises a negative value, so a step past zero is pulled back on
        // the next frame.
        if (shotOffset > 0 && delay - (1/gun.fireRate)/10 < Time.time)
        {
            shotOffset -= 100 * Time.deltaTime;
        }
        else if (shotOffset < 0 && delay - (1/gun.fireRate)/10 < Time.time)
        {
            shotOffset += 100 * Time.deltaTime;
        }

        // Only one kind of target is used per press, in this order: pickups, then the door, then
        // interactables, then notes. The loop runs backward because Use removes the item from
        // pickups during iteration.
        if (Input.GetButtonDown("Use") && pickups.Count > 0 && delay < Time.time)
        {
            for (int i = pickups.Count - 1; i >= 0; i--)
            {
                Use(pickups[i]);
            }

            // Half a second of shared cooldown stops one press from chaining into a second use on
            // the next frame.
            delay = Time.time + 0.5f;
        }
        else if (Input.GetButtonDown("Use") && openableDoor != null && delay < Time.time)
        {
            // && binds tighter than ||, so a normal door checks keys and a special door checks
            // specialKeys. An unlocked door fails both halves.
            if (openableDoor.locked && GameManager.control.playerData.keys < 1 && !openableDoor.special ||
                openableDoor.locked && GameManager.control.playerData.specialKeys < 1 && openableDoor.special)
            {
                // The message bubble appears 3 units above the door, plays its Fade Out animation
                // and is destroyed after 6 seconds.
                GameObject textEffect = Instantiate(textPrefab, openableDoor.transform.position + new Vector3(0, 3),
                    openableDoor.transform.rotation);
                textEffect.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "It's Locked.";
                textEffect.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                Destroy(textEffect, 6f);
            }
            else if (openableDoor.disabled)
            {
                GameObject textEffect = Instantiate(textPrefab, openableDoor.transform.position + new Vector3(0, 3),
                    openableDoor.transform.rotation);
                textEffect.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "It's blocked from the other side.";
                textEffect.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                Destroy(textEffect, 6f);
            }
            else if (openableDoor.requireDeadBoss && GameManager.control.bosses > 0)
            {
                GameObject textEffect = Instantiate(textPrefab, openableDoor.transform.position + new Vector3(0, 3),
                    openableDoor.transform.rotation);
                textEffect.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text =
                    "Kill the boss first.";
                textEffect.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                Destroy(textEffect, 6f);
            }
             
            // This line runs after whichever message branch was taken. The messages only add
            // feedback, and how Open handles the door state is up to Door.
            openableDoor.Open(false);
            delay = Time.time + 0.5f;
        }

        else if (Input.GetButtonDown("Use") && interactions.Count > 0 && delay < Time.time)
        {
            // Iterates backward because Interact removes each entry from interactions.
            for (int i = interactions.Count - 1; i >= 0; i--)
            {
                Interact(interactions[i]);
            }

            delay = Time.time + 0.5f;
        }
        else if (Input.GetButtonDown("Use") && notes.Count > 0 && delay < Time.time)
        {
            // Iterates backward because Read removes each entry from notes.
            for (int i = notes.Count - 1; i >= 0; i--)
            {
                Read(notes[i]);
            }
            delay = Time.time + 0.5f;
        }
        
    }

    private void UpdateStand()
    {
        // Picking up switches off gravity and every collider on the object so it can be carried
        // without pushing the player. This runs before Update's own Use handling, so the same
        // press can also reach those branches.
        if (throwable != null && Input.GetButtonDown("Use"))
        {
            throwable.GetComponent<Rigidbody2D>().gravityScale = 0;
            animation.SetBool("Holding", true);
            animation.SetBool("Heavy", throwable.heavy);

            heldThrowable = throwable;
            foreach (var col in heldThrowable.GetComponents<Collider2D>())
            {
                col.enabled = false;
            }
            heldThrowable.GetComponent<Rigidbody2D>().angularVelocity = 0f;
        }
        else if (heldThrowable != null)
        {
            // A heavy object is carried one unit above the arms. Its x is pinned to the player's
            // centre so it does not drift with the arm pivot.
            var throwPos = heldThrowable.heavy
                ? arms.transform.position + new Vector3(0, 1)
                : arms.transform.position;
            throwPos.x = transform.position.x;
            heldThrowable.transform.position = throwPos;
            // Called every frame while carrying, so every item stays hidden and equipped stays -1
            // until the object is thrown or dropped.
            Equip(-1);

            // Throw aiming needs the Aim button unless the always-aim setting is on.
            if (Input.GetButton("Aim") || GameManager.control.settings.disableClickToAim)
            {
                AimThrowable();
            }
        }
        else
        {
            animation.SetBool("Holding", false);
        }

        // Healing needs the medkit slot, health under 100, at least one heal charge, and half a
        // second beyond the shared cooldown. Afterward delay is set to now without any extra time.
        if (Input.GetButtonDown("Fire1") && GameManager.control.playerData.health < 100 
                                         && GameManager.control.playerData.healAmmo > 0 && equipped == 2 &&
                                         delay + 0.5f < Time.time)
        {
            animation.SetTrigger("Use");

            // Without the cap, health can pass 100. For example, 80 health plus a healthPerHeal of
            // 30 gives 110, which the cap cuts back to 100.
            GameManager.control.playerData.health += GameManager.control.difficulty.healthPerHeal;
            if (GameManager.control.difficulty.useHealthCap && GameManager.control.playerData.health > 100)
            {
                GameManager.control.playerData.health = 100;
            }
            GameManager.control.playerData.healAmmo -= 1;
            delay = Time.time;
        }
        
        // Fire pushes currentFireRate toward maxFireRate, and once the cooldown has passed this
        // line eases it back by the fraction fireRateSpeed each frame. For example, current 20,
        // base 10 and speed 0.1 give 19 on the next frame.
        if (gun.adaptiveFireRate && gun.currentFireRate > gun.fireRate && delay < Time.time)
        {
            gun.currentFireRate = Mathf.Lerp(gun.currentFireRate, gun.fireRate, gun.fireRateSpeed);
        }
        // The condition reads as (Aim held and gun equipped) or (always-aim on, gun equipped, game
        // not paused and no note open).
        if (Input.GetButton("Aim") && equipped == 1 || (GameManager.control.settings.disableClickToAim && equipped == 1 && !GameManager.gui.paused && !GameManager.gui.note.activeSelf))
        {
            // The sight is created lazily on the first aiming frame and reused until aiming stops.
            if (laser == null && gun.laserSight)
            {
                laser = Instantiate(laserPrefab, shot.position, shot.rotation).GetComponent<LineRenderer>();
            }
            // aiming is still false here only on the first aiming frame, because Aim sets it to
            // true, so the camera switches once per aim.
            if (!aiming)
            {
                GameManager.gui.UpdateCamera(1);
            }
            Aim();

            // Semi-automatic guns need a fresh press, while automatic ones fire while held. delay
            // covers the whole burst, so at 10 shots per second a 3-round burst blocks new
            // triggers for 0.3 s.
            if (Input.GetButtonDown("Fire1") && delay < Time.time && gun.type == Gun.GunType.SemiAutomatic)
            {
                burstAmount = gun.burstAmount;
                delay = Time.time + (1 / gun.currentFireRate) * gun.burstAmount;
            }
            else if (Input.GetButton("Fire1") && delay < Time.time && gun.type == Gun.GunType.Automatic)
            {
                burstAmount = gun.burstAmount;
                delay = Time.time + (1 / gun.currentFireRate) * gun.burstAmount;
            }

            // Each burst step fires only if the clip for the current gun id has a round. An empty
            // clip still uses up the step and plays the dry-fire sound.
            if (burstAmount > 0 && burstDelay < Time.time && GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun] > 0)
            {
                burstAmount--;
                GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun]--;
                Fire();
                burstDelay = Time.time + 1 / gun.currentFireRate;
            }
            else if (burstAmount > 0 && burstDelay < Time.time)
            {
                burstAmount--;
                PlaySound(gun.noAmmoSound);
                burstDelay = Time.time + 1 / gun.currentFireRate;
            }
        }
        else
        {
            // When not aiming, the laser is removed, the camera is restored, the arm is reset to
            // unflipped and level, the gun is hidden and the cursor is shown again.
            if (laser != null)
            {
                Destroy(laser.gameObject);
            }

            if (aiming)
            {
                GameManager.gui.UpdateCamera(0);
            }
            aiming = false;
            arms.transform.rotation = Quaternion.Euler(0, 0, 0);
            var scale = arms.transform.localScale;
            scale.x = 1;
            scale.y = 1;
            arms.transform.localScale = scale;
            items[1].gameObject.SetActive(false);
            Cursor.visible = true;
            animation.SetBool("Aiming", false);
        }

        // The melee attack needs an owned melee id and pushes the shared cooldown by that weapon's
        // own delay.
        if (Input.GetButtonDown("Middle Mouse") && delay < Time.time && GameManager.control.playerData.melee > -1)
        {
            Hit();
            delay = Time.time + melee.delay;
        }

        // A reload only starts if the clip is short and reserve ammo remains. In per-bullet mode
        // the cooldown assumes a full clip of reloads, so a 6-round clip at 0.5 s each blocks for
        // 3 s even when fewer rounds are missing.
        if (Input.GetButtonDown("Reload") && delay < Time.time && equipped == 1 &&
            GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun] < gun.ammoPerClip && GameManager.control.playerData.ammo[GameManager.control.playerData.gun] > 0)
        {
            StartCoroutine(Reload());
            delay = Time.time + (gun.reloadPerBullet ? gun.ammoPerClip * gun.reloadTime : gun.reloadTime);
        }

        // Weapon switching is locked while talking to an NPC.
        if (!GameManager.control.talkingToNpc)
        {
            if (Input.GetKeyDown("1"))
            {
                Equip(0);
            }
            else if (Input.GetKeyDown("2"))
            {
                Equip(1);
            }
            else if (Input.GetKeyDown("3"))
            {
                Equip(2);
            }

            // The scroll value is truncated to an int and added to equipped. The Length check
            // keeps the result within items, and Equip treats any id below 0 as holding nothing.
            if (Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0 && items.Length - 1 >= equipped + (int)Input.GetAxisRaw("Mouse ScrollWheel"))
            {
                Equip(equipped + (int)Input.GetAxisRaw("Mouse ScrollWheel"));
            }
        }


        if (GameManager.control.settings.debugCommands)
        {
            CheckForDebugCommands();
        }
    }

    private void UpdateCrawl()
    {
        // Crawling always switches to the candle. Without a candle, Equip leaves the player
        // holding nothing.
        Equip(0);
        // Facing follows the horizontal velocity. When the velocity is exactly zero, the current
        // facing is kept.
        if (GetComponent<Rigidbody2D>().velocity.x < 0)
        {
            var scale = transform.localScale;
            scale.x = -1;
            transform.localScale = scale;
        }
        else if (GetComponent<Rigidbody2D>().velocity.x > 0)
        {
            var scale = transform.localScale;
            scale.x = 1;
            transform.localScale = scale;
        }

        // Going prone drops any carried object by restoring its gravity and colliders. No throwing
        // force is applied.
        if (heldThrowable == null)
        {
            return;
        }
        
        var throwRb = heldThrowable.GetComponent<Rigidbody2D>();
        throwRb.gravityScale = 1;
        foreach (var col in heldThrowable.GetComponents<Collider2D>())
        {
            col.enabled = true;
        }
        heldThrowable = null;
    }

    private void Aim()
    {
        aiming = true;
        items[1].gameObject.SetActive(true);
        animation.SetBool("Aiming", true);
        
        // The line is drawn only for the editor view and has no effect on aiming.
        Debug.DrawLine(arms.transform.position, new Vector3(Camera.main.transform.GetChild(0).GetComponent<Camera>().ScreenToWorldPoint(new Vector3(Input.mousePosition.x * mouseMultiplier, Input.mousePosition.y * mouseMultiplier, 1)).x - transform.position.x, Camera.main.transform.GetChild(0).GetComponent<Camera>().ScreenToWorldPoint(new Vector3(Input.mousePosition.x* mouseMultiplier, Input.mousePosition.y* mouseMultiplier, 1)).y - transform.position.y - aimOffsetY));

        // Camera.main renders into a smaller target texture, so mouse pixels are scaled down to
        // texture pixels before ScreenToWorldPoint. For example, a 1920-pixel-wide screen over a
        // 480-pixel texture gives a ratio of 4, so mouse x 960 maps to 240. A null targetTexture
        // would make these lines throw.
        float pixelWidthOffset = (float)Screen.width / Camera.main.targetTexture.width;
        float pixelHeightOffset = (float)Screen.height / Camera.main.targetTexture.height;
        
        Vector2 direction = (Vector2)Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x/pixelWidthOffset, Input.mousePosition.y/pixelHeightOffset, 1)) - (Vector2)arms.position;
        var angle = Mathf.Atan2(direction.y, direction.x);
        float angleInDegrees = Mathf.Rad2Deg * angle;
        
        // The arm moves 20% of the way from lastRot toward the cursor angle plus recoil each
        // frame. Recoil is multiplied by the facing sign so it is mirrored when the player faces
        // left.
        arms.transform.rotation = Quaternion.Slerp(lastRot, Quaternion.Euler(0,0, angleInDegrees + shotOffset * transform.localScale.x), 0.2f);
        lastRot = arms.transform.rotation;
        
        // Both arm axes take the facing sign, which keeps the gun oriented to match the flipped
        // body.
        var scale = arms.transform.localScale;
        scale.x = transform.localScale.x;
        scale.y = transform.localScale.x;
        arms.transform.localScale = scale;

        Cursor.visible = false;
        
        // The ray is cast 50 units along the muzzle's right axis. A hit point of exactly zero
        // counts as no hit, and the laser then ends at a point 50 units out.
        var hit = Physics2D.Raycast(shot.position, shot.rotation * Vector2.right, 50, layerMask);
        if (laser != null)
        {
            laser.SetPosition(0, shot.position);
            if (hit.point != Vector2.zero)
            {
                laser.SetPosition(1, hit.point);
            }
            else
            {
                laser.SetPosition(1, transform.position + shot.rotation * transform.right * 50);
            }
        }
        Debug.DrawRay(shot.position, transform.position + shot.rotation * transform.right * 50);
    }

    private void Fire()
    {
        // Each shot ramps the adaptive fire rate toward maxFireRate, and UpdateStand eases it back
        // down after the cooldown.
        if (gun.adaptiveFireRate)
        {
            gun.currentFireRate = Mathf.Lerp(gun.currentFireRate, gun.maxFireRate, gun.fireRateSpeed);
        }

        GameManager.control.screenShake = 0.7f;
        // The flash is parented to the muzzle so it follows the arm. Its random y scale between -1
        // and 1 also flips it at random.
        GameObject muzzleFlash = Instantiate(gun.muzzleFlashPrefab, shot.position + new Vector3(0,0,-1), shot.rotation, shot);
        muzzleFlash.transform.localScale = new Vector3(Random.Range(0.8f,1.5f), Random.Range(-1f,1f), 1);
        // This loop runs once per pellet, so a gun with bulletAmount 8 spawns 8 bullets, each with
        // its own spread, sound restart and Fire trigger.
        for (int _ = 0; _ < gun.bulletAmount; _++)
        {
            animation.SetTrigger("Fire");
            audioSources[2].volume = gun.volume;
            audioSources[2].pitch = Random.Range(1f, 1.1f);
            audioSources[2].clip = gun.shotSound;
            audioSources[2].Play();

            var rotation = arms.rotation;
            rotation *= Quaternion.Euler(0,0, Random.Range(-gun.spread, gun.spread));
            GameObject bullet = Instantiate(gun.bulletPrefab, shot.position, rotation);
            bullet.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(gun.bulletVelocity, 0), ForceMode2D.Force);

            // Enemies within 20 × gun.volume of a point 2 units above the player get their
            // cooldown set to 600. For example, a volume of 0.5 gives a radius of 10 units.
            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(transform.position + new Vector3(0,2), 20 * gun.volume);
            foreach (var item in hitColliders)
            {
                if (item.GetComponent<Enemy>() != null)
                {
                    item.GetComponent<Enemy>().cooldown = 600;
                }
            }
        }

        // One casing is ejected per Fire call, however many pellets were fired.
        if (gun.bulletCasingPrefab != null)
        {
            GameObject shell = Instantiate(gun.bulletCasingPrefab, items[1].position, arms.transform.rotation);
            shell.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(Random.Range(-100,-250) * arms.transform.localScale.x,Random.Range(75,350)), ForceMode2D.Force);
        }
        
        // arms.rotation.z is the quaternion's z component, which lies between -1 and 1, so the
        // limit stays close to 90 degrees. Each shot adds between half and all of spreadPerShot.
        if (shotOffset < 90 - arms.rotation.z * transform.localScale.x)
        {
            shotOffset += Random.Range(gun.spreadPerShot/2, gun.spreadPerShot);
        }
    }

    private System.Collections.IEnumerator Reload()
    {
        Debug.Log("Reloading");
        // In per-bullet mode, amount is the smaller of the missing rounds and the reserve. For
        // example, a 6-round clip holding 2 with 3 in reserve loads 3.
        if (gun.reloadPerBullet)
        {
            int amount = Mathf.Min(gun.ammoPerClip - GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun], GameManager.control.playerData.ammo[GameManager.control.playerData.gun]);
                
            if (gun.clipPrefab != null)
            {
                for (int i = 0; i < amount; i++)
                {
                    GameObject clip = Instantiate(gun.clipPrefab, items[1].position + new Vector3(-0.3f * transform.localScale.x,0), arms.transform.rotation * Quaternion.Euler(0,0,90));
                    clip.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(Random.Range(75,125), Random.Range(25,75)), ForceMode2D.Force);
                }
            }
            PlaySound(gun.startReloadSound);
            // Each round waits reloadTime before loading. Switching away from the gun stops the
            // loop but keeps the rounds already loaded, and the final wait and end sound still
            // play.
            for (int i = 0; i < amount; i++)
            {
                if (equipped != 1)
                {
                    break;
                }
                yield return new WaitForSeconds(gun.reloadTime);
                PlaySound(gun.reloadSound);
                GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun]++;
                GameManager.control.playerData.ammo[GameManager.control.playerData.gun]--;
            }

            yield return new WaitForSeconds(gun.reloadTime);
            PlaySound(gun.endReloadSound);
        }
        else
        {
            if (gun.clipPrefab != null)
            {
                var clip = Instantiate(gun.clipPrefab, items[1].position + new Vector3(-0.3f * transform.localScale.x,0), arms.transform.rotation * Quaternion.Euler(0,0,90));
                clip.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(Random.Range(75,125), Random.Range(25,75)), ForceMode2D.Force);
            }
            PlaySound(gun.reloadSound);
            int amount;
            // With discardBullets, the new clip is a full clip, or whatever reserve is left, and
            // the rounds in the old clip are lost. For example, clip size 12, 4 in the clip and 20
            // in reserve end as 12 and 8. Without discarding, 8 move over and the result is 12 and
            // 12.
            if (GameManager.control.difficulty.discardBullets)
            {
                amount = GameManager.control.playerData.ammo[GameManager.control.playerData.gun] >= gun.ammoPerClip
                        ? gun.ammoPerClip
                        : GameManager.control.playerData.ammo[GameManager.control.playerData.gun];
            }
            else
            {
                amount = Mathf.Min(gun.ammoPerClip - GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun], GameManager.control.playerData.ammo[GameManager.control.playerData.gun]);
            }
            
            // This waits about reloadTime divided by the current frame time in frames. Switching
            // away ends the wait early, but the ammo transfer below still happens.
            for (int i = 0; i < gun.reloadTime / Time.deltaTime; i++)
            {
                if (equipped != 1)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
            GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun] = GameManager.control.difficulty.discardBullets ? amount : GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun] + amount;
            GameManager.control.playerData.ammo[GameManager.control.playerData.gun] -= amount;
            
        }
    }

    /// <summary>
    /// Damage to an already dead player is ignored, so Die starts only once, on the hit that
    /// crosses zero.
    /// </summary>
    public void Damage(int damage)
    {
        if (GameManager.control.playerData.health <= 0)
        {
            return;
        }
        GameManager.control.screenShake = 1;
        GameManager.control.playerData.health -= damage;
        if (GameManager.control.playerData.health <= 0)
        {
            StartCoroutine(GameManager.control.Die());
            GameManager.control.screenShake = 3;
        }
    }

    /// <summary>
    /// The random pitch is scaled by timeScale, so slow motion lowers item and weapon sounds. Each
    /// call cuts off whatever source 0 was playing.
    /// </summary>
    public void PlaySound(AudioClip sound)
    {
        audioSources[0].pitch = Random.Range(0.85f, 1.15f) * Time.timeScale;
        audioSources[0].clip = sound;
        audioSources[0].Play();
    }

    /// <summary>
    /// The footstep clip defaults to SoundManager's current sound index. A FootstepSoundOverride on
    /// ground hit within 0.5 units below the player replaces it with its own id.
    /// </summary>
    public void FootStep()
    {
        audioSources[1].pitch = Random.Range(0.85f, 1.15f) * Time.timeScale;
        audioSources[1].clip = footstepSounds[SoundManager.sound.soundIndex];
        var foot = Physics2D.Raycast(transform.position, Vector2.down, 0.5f, layerMask);
        if (foot.collider != null && foot.collider.GetComponent<FootstepSoundOverride>() != null)
        {
            audioSources[1].clip = footstepSounds[foot.collider.GetComponent<FootstepSoundOverride>().id];
        }
        audioSources[1].Play();
    }

    /// <summary>
    /// The object shows its used sprite (index 2), starts any dialog, runs its event and leaves the
    /// interactions list. The sound then comes from dialogSounds or itemSounds depending on whether
    /// it has a DialogGenerator, and the game is saved.
    /// </summary>
    private void Interact(Interactable interaction)
    {
        interaction.GetComponent<SpriteRenderer>().sprite = interaction.sprites[2];
        if (interaction.GetComponent<DialogGenerator>() != null)
        {
            interaction.GetComponent<DialogGenerator>().StartDialog(interaction.GetComponent<DialogGenerator>().dialog);
        }
        interaction.onInteract.Invoke();
        interactions.Remove(interaction);
        if (interaction.GetComponent<DialogGenerator>() != null)
        {
            PlaySound(dialogSounds[interaction.sound]);
        }
        else
        {
            PlaySound(itemSounds[interaction.sound]);
        }
        GameManager.control.Save(false);
    }
    
    private void Use(Item item)
    {
        // Pickups change counters in playerData, Items unlock the candle or medkit, and Gun and
        // Melee replace the owned weapon.
        switch (item.type)
        {
            case Item.ItemType.Pickup :
                switch (item.id)
                {
                    case 0:
                        GameManager.control.playerData.keys += 1;
                        break;
                    case 1:
                        GameManager.control.playerData.specialKeys += 1;
                        break;
                    case 2:
                        // AddAmmo only credits the gun currently owned, so a bundle adds ammo just
                        // for the entry whose id matches playerData.gun.
                        AddAmmo(0,16);
                        AddAmmo(2,24);
                        AddAmmo(3,12);
                        AddAmmo(7,100);
                        AddAmmo(8,100);
                        AddAmmo(9,50);
                        break;
                    case 3:
                        // Returns before the sound, text, removal and save, so the pickup stays in
                        // the world and in pickups for a player without gun 1 or 4.
                        if (GameManager.control.playerData.gun != 1 && GameManager.control.playerData.gun != 4)
                        {
                            return;
                        }
                        AddAmmo(1,18);
                        AddAmmo(4,18);
                        break;
                    case 4:
                        AddAmmo(0,16);
                        AddAmmo(2,24);
                        AddAmmo(3,12);
                        AddAmmo(1,18);
                        AddAmmo(4,18);
                        AddAmmo(4,18);
                        AddAmmo(7,100);
                        AddAmmo(8,100);
                        AddAmmo(9,100);
                        break;
                    case 5:
                        if (GameManager.control.playerData.gun == -1)
                        {
                            return;
                        }
                        // Gives four clips for the current gun, for example 32 rounds for an
                        // 8-round clip. Returning early without a gun leaves the pickup in place.
                        AddAmmo(GameManager.control.playerData.gun, gun.ammoPerClip * 4);
                        break;
                    case 6:
                        GameManager.control.playerData.healAmmo += 1;
                        break;
                    case 7:
                        GameManager.control.playerData.healAmmo += 2;
                        break;
                }
                break;
            case Item.ItemType.Item : 
                switch (item.id)
                {
                    case 0:
                        GameManager.control.playerData.hasCandle = true;
                        Equip(0);
                        break;
                    case 1:
                        GameManager.control.playerData.hasMedkit = true;
                        Equip(2);
                        break;
                }
                break;
            case Item.ItemType.Gun :
                // The old weapon is dropped as its prefab at the player's feet before the new id
                // is stored. Equip(1) then reloads the gun definition from that id.
                if (GameManager.control.playerData.gun > -1)
                {
                    Instantiate(GameManager.control.gunPrefabs[GameManager.control.playerData.gun], transform.position, Quaternion.identity);
                }
                GameManager.control.playerData.gun = item.id;
                Equip(1);
                break;
            
            case Item.ItemType.Melee :
                if (GameManager.control.playerData.melee > -1)
                {
                    Instantiate(GameManager.control.meleePrefabs[GameManager.control.playerData.melee], transform.position, Quaternion.identity);
                }
                GameManager.control.playerData.melee = item.id;
                melee = GameManager.control.melees[GameManager.control.playerData.melee];
                break;
        }
        // Every branch that did not return reaches this point. It plays the item's sound, shows
        // its name above it, removes it from pickups and either destroys it or marks it disabled
        // with the used sprite, then saves.
        PlaySound(itemSounds[item.sound]);
        
        GameObject textEffect = Instantiate(textPrefab, item.transform.position + new Vector3(0, 3),transform.rotation);
        textEffect.GetComponent<SpeechBubble>().text.text = item.itemName;
        textEffect.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
        Destroy(textEffect, 6f);
        pickups.Remove(item);
        if (item.destroyOnPickup)
        {
            DestroyImmediate(item.gameObject);
        }
        else
        {
            item.GetComponent<SpriteRenderer>().sprite = item.sprites[2];
            item.disabled = true;
        }
        GameManager.control.Save(false);
    }

    /// <summary>
    /// Opening a note plays its sound, shows it in the GUI, saves, and returns its sprite to the
    /// idle state (index 0).
    /// </summary>
    private void Read(Note note)
    {
        PlaySound(noteSounds[note.id]);
        Debug.Log("activating note");
        GameManager.gui.OpenNote(note.title, note.body, note.id);
        GameManager.control.Save(false);
        notes.Remove(note);
        note.GetComponent<SpriteRenderer>().sprite = note.sprites[0];
        Debug.Log("activated note");
    }
    
    /// <summary>
    /// Everything is cleared first, so an id the player does not own leaves equipped at -1 without
    /// updating the GUI. An explicit -1 also tells the GUI nothing is held.
    /// </summary>
    private void Equip(int id)
    {
        animation.SetBool("Aiming", false);
        equipped = -1;
        animation.SetInteger("Equipped", -1);
        foreach (Transform item in items)
        {
            item.gameObject.SetActive(false);
        }

        if (id == 0 && GameManager.control.playerData.hasCandle || id == 1 && GameManager.control.playerData.gun > -1 || (id == 2 && GameManager.control.playerData.hasMedkit))
        {
            // The gun definition is refreshed from playerData.gun on every successful equip, which
            // keeps it in step after a gun pickup.
            if (GameManager.control.playerData.gun >= 0)
            {
                gun = GameManager.control.guns[GameManager.control.playerData.gun];
            }
            equipped = id;
            GameManager.gui.UpdateItem(id);
            items[id].gameObject.SetActive(true);
            animation.SetInteger("Equipped", id);
            animation.SetInteger("Gun", GameManager.control.playerData.gun);
        }
        else if (id == -1)
        {
            equipped = id;
            GameManager.gui.UpdateItem(id);
        }

        // Any equip change removes the laser sight, and Aim rebuilds it if needed.
        if (laser != null)
        {
            Destroy(laser.gameObject);
        }
    }

    /// <summary>
    /// The swing casts 2-unit rays from one unit above the player, starting straight up. It steps
    /// by rayArk/rayAmount toward the facing side while current is above -rayArk, and a rayArk of 0
    /// casts nothing. A target struck by several rays takes damage once per ray.
    /// </summary>
    private void Hit()
    {
        animation.SetTrigger("Hit");
        Quaternion dir = Quaternion.Euler(0, 0, 90);
        var current = 0f;
        while (current > -melee.rayArk)
        {
            RaycastHit2D hit = Physics2D.Raycast(transform.position + new Vector3(0, 1), dir * Vector2.right, 2, layerMask);

            if (hit.collider != null)
            {
                PlaySound(melee.hitSound);
                if (hit.collider.GetComponent<Rigidbody2D>() != null)
                {
                    // A hit body is pushed with a force of 100 along the ray at the point of
                    // contact.
                    hit.collider.GetComponent<Rigidbody2D>().AddForceAtPosition(dir * Vector2.right * 100, hit.point);
                }
                Debug.DrawLine(transform.position + new Vector3(0,1), hit.point, Color.green, 1);
                switch (hit.collider.tag)
                {
                    case "Enemy":
                        hit.collider.GetComponent<Enemy>().Damage(melee.damage);
                        break;
                    case "Boss":
                        hit.collider.GetComponent<Boss>().Damage(melee.damage);
                        break;
                    case "DeadBoss":
                        StartCoroutine(hit.collider.GetComponent<DeadBoss>().Die(true));
                        break;
                    case "EnemyBullet":
                        // A struck enemy bullet has its velocity set along the player's up axis at
                        // its own speed, and then its Die is called.
                        hit.collider.GetComponent<EnemyBullet>().rb.velocity = transform.rotation * Vector2.up * hit.collider.GetComponent<EnemyBullet>().speed;
                        hit.collider.GetComponent<EnemyBullet>().Die();
                        break;
                    case "Destroyable":
                        hit.collider.GetComponent<Destroyable>().Damage(10);
                        break;
                    case "Head":
                        // A head collider sits on a child of the enemy, so the Enemy is read from
                        // the parent and damage is multiplied by its headshotMultiplier.
                        hit.collider.transform.parent.GetComponent<Enemy>().Damage(melee.damage * hit.collider.transform.parent.GetComponent<Enemy>().headshotMultiplier);
                        break;
                }
            }
            else
            {
                PlaySound(melee.missSound);
                Debug.DrawRay(transform.position + new Vector3(0, 1), dir * Vector2.right * 2, Color.red, 1);
            }

            // The facing sign mirrors the sweep so it turns toward whichever side the player
            // faces.
            dir = Quaternion.Euler(0, 0, 90 + current * (int)transform.localScale.x);
            current -= melee.rayArk / melee.rayAmount;
        }
    }

    private void CheckForDebugCommands()
    {
        // Debug keys: G with Shift credits ammo, and G with a digit selects a gun. B with a digit
        // picks a melee weapon. C, M and K grant items, heal charges and keys, X teleports to the
        // cursor, and N advances the endless wave.
        if (Input.GetKey("g"))
        {
            if (Input.GetKey("left shift"))
            {
                // AddAmmo ignores every id except the current gun, so only that gun gains three
                // clips.
                for (int i = 0; i < GameManager.control.playerData.ammo.Length; i++)
                {
                    AddAmmo(i, GameManager.control.guns[i].ammoPerClip * 3);
                }
            }
            else
            {
                for (int i = 0; i < GameManager.control.guns.Length; i++)
                {
                    if (Input.GetKeyDown(i.ToString()))
                    {
                        GameManager.control.playerData.gun = i;
                        Equip(1);
                    }
                }
            }
        }
        else if (Input.GetKey("b"))
        {
            for (int i = 0; i < GameManager.control.melees.Length; i++)
            {
                if (Input.GetKeyDown(i.ToString()))
                {
                    GameManager.control.playerData.melee = i;
                    melee = GameManager.control.melees[GameManager.control.playerData.melee];
                }
            }
        }
        else if (Input.GetKeyDown("c"))
        {
            GameManager.control.playerData.hasCandle = true;
            Equip(0);
        }
        else if (Input.GetKeyDown("m"))
        {
            if (Input.GetKey("left shift"))
            {
                GameManager.control.playerData.healAmmo += 1;
            }
            else
            {
                GameManager.control.playerData.hasMedkit = true;
                Equip(2);
            }
        }
        else if (Input.GetKeyDown("k"))
        {
            if (Input.GetKey("left shift"))
            {
                GameManager.control.playerData.specialKeys += 1;
            }
            else
            {
                GameManager.control.playerData.keys += 1;
            }
        }
        else if (Input.GetKeyDown("x"))
        {
            float pixelWidthOffset = (float)Screen.width / Camera.main.targetTexture.width;
            float pixelHeightOffset = (float)Screen.height / Camera.main.targetTexture.height;

            // This uses the same screen-to-texture scaling as Aim. z is zeroed so the player stays
            // on the 2D plane.
            var pos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x/pixelWidthOffset, Input.mousePosition.y/pixelHeightOffset, 1));
            pos.z = 0;
            transform.position = pos;
        }
        else if (Input.GetKeyDown("n") && GameManager.control.endlessMode)
        {
            GameManager.endlessSpawner.currentWave++;
        }
    }

    /// <summary>
    /// Light objects rotate with the cursor angle, while heavy ones stay level. The throw direction
    /// uses the cursor angle in both cases.
    /// </summary>
    private void AimThrowable()
    {
        float pixelWidthOffset = (float)Screen.width / Camera.main.targetTexture.width;
        float pixelHeightOffset = (float)Screen.height / Camera.main.targetTexture.height;
        Vector2 direction = (Vector2)Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x/pixelWidthOffset, Input.mousePosition.y/pixelHeightOffset, 1)) - (Vector2)arms.position;
        var angle = Mathf.Atan2(direction.y, direction.x);
        float angleInDegrees = Mathf.Rad2Deg * angle;

        if (!heldThrowable.heavy)
        {
            arms.transform.rotation = Quaternion.Euler(0,0, angleInDegrees);
            heldThrowable.transform.rotation = Quaternion.Euler(0,0, angleInDegrees);
        }
        else
        {
            arms.transform.rotation = Quaternion.identity;
            heldThrowable.transform.rotation = Quaternion.identity;
        }

        var scale = arms.transform.localScale;
        scale.x = transform.localScale.x;
        scale.y = transform.localScale.x;
        arms.transform.localScale = scale;
        // The carried object takes the arm's scale, so it flips with the player's facing.
        heldThrowable.transform.localScale = scale;
        Cursor.visible = false;
        
        Debug.DrawRay(heldThrowable.transform.position, Quaternion.Euler(0,0, angleInDegrees) * Vector2.right * 20);
        
        var throwRb = heldThrowable.GetComponent<Rigidbody2D>();
        // Throwing restores gravity and colliders and adds a 5000-unit force along the aim, then
        // frees the hands. The next UpdateStand frame clears the Holding animation.
        if (Input.GetButtonDown("Fire1"))
        {
            throwRb.gravityScale = 1;
            throwRb.AddForce(Quaternion.Euler(0,0, angleInDegrees) * Vector2.right * 5000, ForceMode2D.Force);
            foreach (var col in heldThrowable.GetComponents<Collider2D>())
            {
                col.enabled = true;
            }

            heldThrowable = null;
        }
    }

    /// <summary>
    /// Ammo only counts when id is the gun currently owned. Any other id is ignored.
    /// </summary>
    private void AddAmmo(int id, int amount)
    {
        if (id == GameManager.control.playerData.gun)
        {
            GameManager.control.playerData.ammo[id] += amount;
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        Debug.Log("Entered the trigger of " + other.name);
        // Highlighting uses sprite index 1, leaving uses 0 and used objects show 2. Disabled items
        // and disabled Interactable components are not added.
        switch (other.tag)
        {
            case "Item":
                if (other.GetComponent<Item>().disabled)
                {
                    return;
                }
                Item item = other.GetComponent<Item>();
                pickups.Add(item);
                item.GetComponent<SpriteRenderer>().sprite = item.sprites[1];
                break;
            case "SoundArea":
                SoundArea area = other.GetComponent<SoundArea>();
                StartCoroutine(SoundManager.sound.UpdateSound(area.clipIndex));
                // The music clip and the mixer snapshot both switch to the area's settings, and
                // the area is remembered so leaving it can be matched.
                area.snapshot.TransitionTo(0.1f);
                soundArea = area.gameObject;
                break;
            case "Door":
                Door door = other.GetComponent<Door>();
                door.GetComponent<SpriteRenderer>().sprite = door.sprites[1];
                // Only one door is tracked, so entering a second door's trigger replaces the
                // first.
                openableDoor = door;
                break;
            case "Interactable":
                Interactable interactable = other.GetComponent<Interactable>();
                if (interactable.enabled)
                {
                    interactions.Add(interactable);
                    interactable.GetComponent<SpriteRenderer>().sprite = interactable.sprites[1];
                }
                break;
            case "Throwable":
                throwable = other.GetComponent<Throwable>();
                throwable.GetComponent<SpriteRenderer>().sprite = throwable.sprites[1];
                break;
            case "Note":
                Note note = other.GetComponent<Note>();
                notes.Add(note);
                note.GetComponent<SpriteRenderer>().sprite = note.sprites[1];
                break;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        Debug.Log("Exited the trigger of " + other.name);
        switch (other.tag)
        {
            case "Item":
                if (other.GetComponent<Item>().disabled)
                {
                    return;
                }
                Item item = other.GetComponent<Item>();
                pickups.Remove(item);
                item.GetComponent<SpriteRenderer>().sprite = item.sprites[0];
                break;
            case "SoundArea":
                SoundArea area = other.GetComponent<SoundArea>();
                // Sound reverts to clip 1 and the outside snapshot only when leaving the area that
                // is still current, so leaving an overlapped area does not cancel the newer one.
                if (area.clipIndex == SoundManager.sound.soundIndex && area.gameObject == soundArea)
                {
                    StartCoroutine(SoundManager.sound.UpdateSound(1));
                    SoundManager.sound.outsideSnapshot.TransitionTo(0.1f);
                }
                break;
            case "Door":
                Door door = other.GetComponent<Door>();
                door.GetComponent<SpriteRenderer>().sprite = door.sprites[0];
                // Clears the door slot even if the door being left is not the one stored.
                openableDoor = null;
                break;
            case "Interactable":
                Interactable interactable = other.GetComponent<Interactable>();
                interactions.Remove(interactable);
                interactable.GetComponent<SpriteRenderer>().sprite = interactable.sprites[0];
                // Walking away from a talking NPC ends the dialog, closes the answer panel and
                // unlocks weapon switching.
                if (interactable.GetComponent<DialogGenerator>())
                {
                    interactable.GetComponent<DialogGenerator>().StopDialog(true); 
                    GameManager.gui.CloseDialogAnswers();
                    GameManager.control.talkingToNpc = false;
                }
                break;
            case "Throwable":
                // The field is reassigned to the object being left only to reset its sprite, then
                // cleared.
                throwable = other.GetComponent<Throwable>();
                throwable.GetComponent<SpriteRenderer>().sprite = throwable.sprites[0];
                throwable = null;
                break;
            case "Note":
                Note note = other.GetComponent<Note>();
                notes.Remove(note);
                note.GetComponent<SpriteRenderer>().sprite = note.sprites[0];
                GameManager.gui.CloseNote();
                break;
            case "Dialog":
                break;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Bumping into a door faster than 0.5 relative speed, after the cooldown, tries it like
        // the Use key and shows the same messages.
        if (collision.collider.GetComponent<Door>() != null && delay < Time.time)
        {
            if (collision.relativeVelocity.magnitude > 0.5)
            {
                Door door = collision.collider.GetComponent<Door>();
                if (door.locked && GameManager.control.playerData.keys < 1 && !door.special || door.locked && GameManager.control.playerData.specialKeys < 1 && door.special)
                {
                    GameObject textEffect = Instantiate(textPrefab, door.transform.position + new Vector3(0, 3), door.transform.rotation);
                    textEffect.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "It's locked.";
                    textEffect.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                    Destroy(textEffect, 6f);
                }
                else if (door.disabled)
                {
                    GameObject textEffect = Instantiate(textPrefab, door.transform.position + new Vector3(0, 3), door.transform.rotation);
                    textEffect.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "It's blocked from the other side.";
                    textEffect.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                    Destroy(textEffect, 6f);
                }
                else if (door.requireDeadBoss && GameManager.control.bosses > 0)
                {
                    GameObject textEffect = Instantiate(textPrefab, door.transform.position + new Vector3(0, 3), door.transform.rotation);
                    textEffect.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Kill the boss first.";
                    textEffect.GetComponentInChildren<Animator>().SetTrigger("Fade Out");
                    Destroy(textEffect, 6f);
                }
                
                door.Open(false);
                openableDoor = null;
                delay = Time.time + 0.5f;
            }
        }
        // Vertical impacts above 20 deal damage equal to that speed truncated, so 23.7 deals 23.
        if (collision.relativeVelocity.y > 20)
        {
            Damage((int)collision.relativeVelocity.y);
        }
    }
}
