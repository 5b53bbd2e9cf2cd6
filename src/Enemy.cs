using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(HealthBar))]
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Animator))]
public class Enemy : Entity
{
    // Components
    public Rigidbody2D rb; // Rigidbody, used by most enemies
    public Animator anim; // Animator for animations
    public AudioSource[] audioSources; // All audio sources for the enemy, 1 for footsteps and 2 for sound effects
    private bool onLadder; // If enemy is on a ladder

    public int headshotMultiplier = 20; // Base amount of damage a headshot does + regular damage
    [Header("Enemy Data")]
    public int maxHealth; // Max health, used before health is multiplied by difficulty
    public int cooldown; // How long before an enemy starts pursing the player
    public float detectionRange; // Range from the enemy to the player before it can see them
    public float FOV = 45f; // Field of view, used to see the player
    public LayerMask coverMask; // Layer mask that blocks the enemy from seeing the object
    public LayerMask ground; // Ground to detect movement
    public float idleAreaMin = -5f; // How far the enemy will move when idle left
    public float idleAreaMax = 5f; // How far the enemy will move when idle right
    private int idleOffset; // Random number to make sure enemies don't idle the same direction
    public Vector3 raycastOffset = new Vector3(0f, 2f , 0f); // Offset for the start of raycasts
    public Vector3 direction; // Direction for enemy to look at
    public Vector3 idlePosition; // Position enemy idles at, uses direction to move side to side
    private int idleMult = 1; // Multiplier used to slow idle speed down
    private Vector2 velocity; // Velocity of the entity
    private bool canMove; // If the entity can move or if it'll get stuck moving

    [Header("Movement Data")]
    public float speedMult = 1f; // Multiplier to make entity faster or slower
    public Vector2 speed = new Vector2(5, 0); // Speed the enemy can move

    [Header("Combat Data")]
    public EnemyAttack[] attacks; // Array of attacks the enemy can use
    public bool attackOnDeath; // If the entity should attack on death
    public int onDeathAttack; // Which attack should be used on death
    public int damage; // Damage multiplier applied to the attacks
    public float attackDelay; // Delay used before an enemy can do another attack
    public LayerMask layerMask; // LayerMask to use for raycasts when attacking
    public LayerMask pathMask; // LayerMask to use for raycasts when pathfinding
    public Transform shot; // Transform to shoot out bullets from, used with shotDirection
    public GameObject bloodHitPrefab; // Prefab to show when an enemy's raycast hit's player independently of bullets
    public Vector3 shotDirection; // Position to aim raycasts to
    public GameObject spawnPrefab; // Prefab to spawn before attacking, used with the Spawn attack type

    [Header("Sound Data")]
    public AudioClip deathSound; // Sound to play when enemy dies
    public AudioClip headShotSound; // Sound to play when player does a headshot
    public AudioClip[] hurtSound; // Sounds to play when hurt
    public AudioClip[] footstepSounds; // Footstep sounds that are played depending on what surface the enemy is walking on

    public enum AttackType {Projectile, Melee, Spawn, Area, Laser} // Enum for attack types
    
    public void Start()
    {
        audioSources = GetComponents<AudioSource>();
        rb = GetComponent<Rigidbody2D>();
        anim = GetComponent<Animator>();

        GameManager.control.enemies++;
        maxHealth = health;

        damage = (int)(damage * GameManager.control.difficulty.enemyDamageMultiplier);
        health = (int)(health * GameManager.control.difficulty.enemyHealthMultiplier);
        speed *= GameManager.control.difficulty.enemySpeedMultiplier;
        idlePosition = transform.position;
        speed *= Random.Range(0.8f, 1.2f);
        direction = Vector2.right * transform.localScale.x;
        audioSources[1].pitch = Random.Range(0.5f, 1.5f);
        idleOffset = Random.Range(-100, 100);
        anim.SetFloat("Speed", Mathf.Abs(rb.velocity.x));
        if (dead)
        {
            Damage(health);
        }
        base.Start();
    }

    public void Update()
    {
        if (Time.timeScale == 0 || dead) return; // Stop if game is paused or entity is dead
        if (health > 0 && cooldown >= 0) // If entity is alive and isn't close to the player to idle
        {
            if (CanSeePlayer() || cooldown > 0 || Vector2.Distance(transform.position, GameManager.control.player.transform.position) < 3) // Check if entity can see player or if entity is currently alerted of player pos
            {
                Move();
            } 
            else
            {
                Idle();
            }
            anim.SetFloat("Speed", Mathf.Abs(rb.velocity.x));
            if(cooldown > 0) cooldown--; // Cooldown down
        } 
        else if (health > 0)
        {
            cooldown++;// Lower cooldown
        }
    }

    public void Move()
    {
        Debug.DrawLine(transform.position, transform.position + direction, Color.yellow); // Draw line for entity direction
        if (Vector2.Distance(transform.position, GameManager.control.player.transform.position) > 1f)
        {
            // Attack
            if (attackDelay + 3 < Time.time)
            {
                EnemyAttack at = attacks[Random.Range(0, attacks.Length)];
                if (at.type == AttackType.Projectile || at.type == AttackType.Laser)
                {
                    StartCoroutine(Attack(at));
                    attackDelay = Time.time+at.delayAmount;
                }
            }

            // Move
            if (GameManager.control.player.transform.position.y - transform.position.y > 3f || GameManager.control.player.transform.position.y - transform.position.y < -3f)
            {
                // Find path if player is above or below entity
                if (Physics2D.Raycast(transform.position, Vector2.down, 1000, layerMask).collider?.tag != "Player")
                {
                    float rightDist = Physics2D.Raycast(transform.position + raycastOffset, Vector2.right, 1000, pathMask).distance;
                    float leftDist = Physics2D.Raycast(transform.position + raycastOffset, Vector2.left, 1000, pathMask).distance;

                    if (rightDist > leftDist && rightDist > 2 && canMove) // Preffer right
                    {
                        direction = Vector2.right;
                        transform.localScale = new Vector3(1f, 1f, 1f);
                    }
                    else if (leftDist > 2 && canMove)
                    {
                        direction = Vector2.left;
                        transform.localScale = new Vector3(-1f, 1f, 1f);
                    } 
                    else
                    {
                        canMove = false;
                    }
                    Debug.DrawLine(transform.position, transform.position + direction, Color.green);
                }
            }
            else
            {
                canMove = true;
                if (GameManager.control.player.transform.position.x > transform.position.x) // if player is on the right side of entity
                {
                    direction = Vector2.right;
                    transform.localScale = new Vector3(1f, 1f, 1f);
                }
                else if (GameManager.control.player.transform.position.x < transform.position.x) // if player is on the left side of entity
                {
                    direction = Vector2.left;
                    transform.localScale = new Vector3(-1f, 1f, 1f);
                }
            }

            if (GameManager.control.player.transform.position.x - transform.position.x > 1f || GameManager.control.player.transform.position.x - transform.position.x < -1f) // if enemy is not within 1 of the player
            {
                velocity.x = Mathf.Lerp(velocity.x, transform.localScale.x * speed.x * speedMult, 0.03f); // Lerp velocity towards player
                velocity.y = Mathf.Lerp(velocity.y, transform.localScale.y * speed.y * speedMult, 0.03f);
            }
        }
        else
        {
            if (attackDelay < Time.time) // Attack if close to player
            {
                EnemyAttack at = attacks[Random.Range(0, attacks.Length)];
                if (at.type != AttackType.Projectile && at.type != AttackType.Laser) // Delay projectile and laser attacks
                {
                    Debug.Log(at.type);
                    StartCoroutine(Attack(at));
                }
                attackDelay = Time.time+at.delayAmount;
            }
        }

        if (CheckCollisions()) // Check if there is ground below
        {
            rb.velocity = velocity;
        }

        if(onLadder)
        {
            if (GameManager.control.player.transform.position.y >= transform.position.y) // Climb ladder
            {
                rb.gravityScale = 0f;
            }
            else
            {
                rb.gravityScale = 1f;
            }
        }
        else
        {
            rb.gravityScale = 1f;
        }
    }

    public void Idle()
    {
        float idleInput = Mathf.PerlinNoise(Time.time/10, idleOffset) * 2 - 1; // Map direction to a perlin noise curve
        if (idleInput < 0.05f && idleInput > -0.05f) idleInput = 0; // Stop noise misfires

        if (transform.position.x < idlePosition.x + idleAreaMin && idleInput * idleMult < 0f || transform.position.x > idlePosition.x + idleAreaMax && idleInput * idleMult > 0f) // Stop enemy from going too far away
        {
            idleMult = -idleMult;
        }

        if (idleInput * idleMult > 0f) // Go right or left
        {
            direction = Vector2.right;
            transform.localScale = new Vector3(1f, 1f, 1f);
        } 
        else if (idleInput * idleMult < 0f)
        {
            direction = Vector2.left;
            transform.localScale = new Vector3(-1f, 1f, 1f);
        }
        Debug.DrawLine(transform.position + raycastOffset, transform.position + raycastOffset + (direction * Mathf.Abs(idleInput * idleMult)), Color.cyan);
        rb.velocity = idleInput * speed * idleMult + new Vector2(0, rb.velocity.y); // Set velocity, keeping the fall
    }

    IEnumerator Attack(EnemyAttack attack, bool doAnim = true) // Coroutine for the attack
    {
        speedMult = -0.2f; // Slow entity down when attacking
        if (attack.type == AttackType.Melee)
        {
            if (doAnim) // Animate the entity
            {
                anim.SetTrigger("Melee");
                yield return new WaitForSeconds(attack.animationDelay);
            }
            if (attack.prefab != null) // Instantiate prefab thats set on the attack, used for a sound that doesn't use bullets
            {
                Instantiate(attack.prefab, transform.position +raycastOffset, Quaternion.identity, transform);
            }
            var hit = Physics2D.Raycast(transform.position + raycastOffset, direction, 2.5f, layerMask); // Raycast for hit
            if (hit.collider != null)
            {
                Debug.DrawLine(transform.position + raycastOffset, hit.point, Color.green, attack.delayAmount);
                if (hit.collider.tag == "Player") // If player is hit, do damage
                {
                    Debug.Log("Somthing has hit the player!");
                    hit.collider.GetComponent<Player2D>().Damage((int)(attack.damage * damage));
                    Instantiate(bloodHitPrefab, hit.point, Quaternion.LookRotation(transform.TransformDirection(Vector3.forward), hit.normal));
                }
            }
            else
            {
                Debug.DrawRay(transform.position + raycastOffset, direction, Color.red, attack.delayAmount); // Draw a red line for if there's no hit
            }
        } 
        else if (attack.type == AttackType.Projectile) // Projectile attack
        {
            if(doAnim)// Animate the entity
            {
                anim.SetTrigger("Ranged");
                yield return new WaitForSeconds(attack.animationDelay);
            }
            var bullet = Instantiate(attack.prefab, shot.position, Quaternion.identity);
            float AngleRad = Mathf.Atan2(shotDirection.x - shot.transform.position.x, shotDirection.y - shot.transform.position.y);
            float AngleDeg = Mathf.Rad2Deg * AngleRad;
            bullet.transform.rotation = Quaternion.Euler(0, 0, -AngleDeg);
            bullet.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(0, attack.speed), ForceMode2D.Impulse);
            bullet.GetComponent<EnemyBullet>().damage = (int)(attack.damage * damage);
        }
        else if (attack.type == AttackType.Area) // Area attack
        {
            if (doAnim) // Animate the entity
            {
                anim.SetTrigger("Area");
                yield return new WaitForSeconds(attack.animationDelay);
            }

            RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 0.1f, layerMask); // Raycast to the ground to make the attack be on the ground

            Vector2 normal = hit.normal; // Used to make prefab point away from the ground

            Instantiate(attack.prefab, transform.position, Quaternion.LookRotation(Vector3.forward, normal)); // Instantiate prefab

            RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position + (Vector3)normal*0.1f, Vector3.ProjectOnPlane(Vector2.right, normal), 3,  layerMask); // Raycast using the normal of the enemy to cast away from the ground
            Debug.DrawRay(transform.position + (Vector3)normal * 0.1f + Vector3.left * 3, Vector3.ProjectOnPlane(Vector2.right, normal) * 6, Color.green, 3); // Draw line to show the raycast

            foreach (var hit2 in hits) // Foreach hit from raycast, hopefully only one hit
            {
                if (hit2.collider.tag == "Player") // If player is hit, do damage
                {
                    Debug.Log("Hit " + hit2.collider.name);
                    hit2.collider.GetComponent<Player2D>().Damage((int)(attack.damage*damage));
                }
            }

            hits = Physics2D.RaycastAll(transform.position + (Vector3)normal*0.1f, Vector3.ProjectOnPlane(Vector2.left, normal), 3,  layerMask); // Raycast in the other direction
            foreach (var hit2 in hits) // Foreach hit from raycast, hopefully only one hit
            {
                if (hit2.collider.tag == "Player")
                {
                    Debug.Log("Hit " + hit2.collider.name);
                    hit2.collider.GetComponent<Player2D>().Damage((int)(attack.damage*damage));
                }
            }
        }
        else if (attack.type == AttackType.Spawn) // Spawn attack
        {
            if(doAnim)// Animate the entity
            {
                anim.SetTrigger("Spawn");
                yield return new WaitForSeconds(attack.animationDelay);
            }
            float random = Random.Range(-5, 5); // Random to pick some random entities
            Instantiate(spawnPrefab, transform.position + new Vector3(random, 0, 0), Quaternion.identity); // Instantiate the first part of the spawn
            Instantiate(attack.prefab, transform.position + new Vector3(random, 0, 0), Quaternion.identity); // Instantiate the second part of the spawn (the enemy)
        }
        else if (attack.type == AttackType.Laser) // Laser attack
        {
            if (doAnim) // Animate the entity
            {
            anim.SetTrigger("Ranged");
            yield return new WaitForSeconds(attack.animationDelay);
            }
            var laser = Instantiate(attack.prefab, transform.position, Quaternion.identity).GetComponent<LineRenderer>(); // Instantiate prefab and get the Linerenderer it comes with

            laser.SetPosition(0, shot.position); // Set the first point to the end of the enemy's arm
            laser.SetPosition(1, shot.position+ (GameManager.control.player.transform.position - transform.position) * 5); // Set the second point to up to 5 times
            RaycastHit2D[] hits = Physics2D.RaycastAll(transform.position, GameManager.control.player.transform.position - transform.position, 5, layerMask);
            foreach (var hit in hits)
            {
                if (hit.collider.tag == "Player") // Damage player when hit
                {
                    Debug.Log("Hit " + hit.collider.name);
                    hit.collider.GetComponent<Player2D>().Damage((int)(attack.damage * damage));
                }
            }
        }
        speedMult = 1f; // Set speedMult back to 1 because the attack is over
        Debug.Log("Enemy Attack");
    }

    public void Damage(int amount)
    {
        PlaySound(hurtSound[Random.Range(0, hurtSound.Length)]); // Play hurt sound
        anim.SetTrigger("Damage"); // Animate entity
        base.Damage(amount);
    }

    public override void Die()
    {
        PlaySound(deathSound); // Play death sound
        anim.SetTrigger("Die"); // Animate entity
        audioSources[1].Stop();
        rb.gravityScale = 1f; // Reset gravity scale
        if (dead)
        {
            foreach (var audio in audioSources) // Stop all audio
            {
                audio.Stop();
            }
            anim.speed = 10f; // Speed animation up
        }
        if (attackOnDeath)
        {
            StartCoroutine(Attack(attacks[onDeathAttack], false)); // Start attack on death attack
        }
        foreach (var col in GetComponents<Collider2D>()) // Disable all colliders so physics don't act weird
        {
            col.enabled = false;
        }
        foreach (var col in transform.GetChild(0).GetComponents<Collider2D>())
        {
            col.enabled = false;
        }

        float dropChance = ((float)id / (GameManager.control.enemyPrefabs.Length-1))/2;
        if (GameManager.control.endlessMode && GameManager.Chance(dropChance)) // Chance to spawn item, dependant on what enemy type it is
        {
            Instantiate(GameManager.control.endlessModeItemPrefabs[Random.Range(0, GameManager.control.endlessModeItemPrefabs.Length)], transform.position, Quaternion.identity);
            Debug.Log("Enemy dropped something");
        }

        GameManager.control.enemies--; // Update enemy count
        dead = true; // Set dead to true so damage doesn't reset anim and add an enemy to enemy count
    }

    public bool CanSeePlayer() // Check if the enemy can see the player
    {
        RaycastHit2D hit;
        Vector3 playerDir = GameManager.control.player.transform.position +  new Vector3(0, 0.8f) - (transform.position + raycastOffset);
        if (Vector3.Angle(playerDir, direction) <= FOV*0.5f) // Check if player is within FOV
        {
            hit = Physics2D.Raycast(transform.position + raycastOffset, playerDir, detectionRange, coverMask);
            if (hit.collider != null)
            {
                Debug.DrawLine(transform.position + raycastOffset, hit.point, Color.green);
                if (hit.transform.CompareTag("Player")) // Check if has hit the player, if so alert enemies in a 5 metre radius
                {
                    foreach (var col in Physics2D.OverlapCircleAll(transform.position + new Vector3(0, 2, 0), 5)) {
                        if (col.GetComponent<Enemy>() != null)
                        {
                            col.GetComponent<Enemy>().cooldown = 600;
                        }
                    }
                    cooldown = 500;
                    return true;
                }
            }
            else
            {
                Debug.DrawRay(transform.position + raycastOffset, playerDir, Color.red);
            }
        }
        
        return false;
    }

    public void PlaySound(AudioClip sound)
    {
        audioSources[2].pitch = Random.Range(0.8f, 1.2f); // Randomise pitch so sounds don't sound repetative
        audioSources[2].clip = sound;
        audioSources[2].Play(); // Play sound
    }

    public void FootStep() // Footsteps to play. They get called by animation events
    {
        audioSources[0].pitch = Random.Range(0.85f, 1.15f); // Wide pitch range change for footsteps as entity moves
        audioSources[0].clip = footstepSounds[SoundManager.sound.soundIndex]; // Change which footstep to use based on the sound manager (more efficient than doing a GetComponent<FootstepSoundOverride>() on every hit
        var hit = Physics2D.Raycast(transform.position, Vector2.down, 0.5f, layerMask);
        if (hit.collider != null)
        {
            if (hit.collider.GetComponent<FootstepSoundOverride>() != null) // If ground has footstep sound override component, change footstep sound
            {
                audioSources[0].clip = footstepSounds[hit.collider.GetComponent<FootstepSoundOverride>().id];
            }
        }
        audioSources[0].Play();
    }

    /// <summary>
    /// Check for door collisions using force from the collision
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.relativeVelocity.magnitude > 0.5f)
        {
            if (collision.collider.GetComponent<Door>() != null)
            {
                Door door = collision.collider.GetComponent<Door>();
                door.Open(true);
            }
        }
    }

    /// <summary>
    /// Check to see if enemy is on a ladder
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "Climbable")
        {
            onLadder = true;
        }
    }

    /// <summary>
    /// Check to see if enemy is not on a ladder
    /// </summary>
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.tag == "Climbable")
        {
            onLadder = false;
        }
    }

    /// <summary>
    /// Check below the enemy to see if ground is there
    /// </summary>
    public bool CheckCollisions()
    {
        var hit = Physics2D.CircleCast(transform.position, 0.1f, Vector2.down, 0.1f, ground);
        if (hit.collider != null)
        {
            Debug.DrawLine(transform.position, hit.point);
            if (hit.collider.tag == "Ground")
                return true;
            else
                return false;
        }
        else
        {
            hit = Physics2D.CircleCast(transform.position, 0.2f, Vector2.left, 0.5f, ground); // If there's no ground below for whatever reason, try to check if there's ground on it's side and try to fix it
            if (hit.collider != null)
            {
                Debug.DrawLine(transform.position, hit.point);
                if (hit.collider.tag == "Ground")
                    return true;
                else
                    return false;
            }
            else
            {
                hit = Physics2D.CircleCast(transform.position, 0.2f, Vector2.right, 0.5f, ground);
                if (hit.collider != null)
                {
                    Debug.DrawLine(transform.position, hit.point);
                    if (hit.collider.tag == "Ground")
                        return true;
                    else
                        return false;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Load enemy
    /// </summary>
    public override void Load(ObjectData dataToLoad)
    {
        EnemyData data = (EnemyData)dataToLoad;
        direction.x = data.dirX;
        loaded = true;
        base.Load(dataToLoad);
    }

    /// <summary>
    /// Save enemy
    /// </summary>
    public override ObjectData Save(ObjectData dataToUse)
    {
        EnemyData data = (EnemyData)base.Save(dataToUse);
        data.dirX = direction.x;
        return data;
    }
}

[System.Serializable]
public class EnemyAttack
{
    public string name = "Attack"; // Name for attack (for easier identification for editors)
    public Enemy.AttackType type; // Type of attack
    public float delayAmount; // How long before enemy can attack again
    public float animationDelay; // Delay before attack starts
    public float damage; // Damage of the attack
    public float spread; // If applicable to attack, amount the attack can spread
    public float speed; // Speed of projectile, if applicable
    public GameObject prefab; // Prefab of the attack, if applicable
}
