// The example's scenes, built in code with the engine stand-in (the engine's scene files are not written):
// MainMenu, LEVEL ENDLESS and every other level name. Art is blank: sprites, clips and textures are named
// placeholders. Layers: 2 Ignore Raycast (plain triggers), 5 UI, 8 Ground, 9 Player, 10 Enemy, 11 Item,
// 12 Interactive (doors, NPCs, throwables), 13 Bullet, 14 EnemyBullet.
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Menus;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Builds every scene in code. MainMenu's builder creates the prefab assets and fills GameManager's
/// arrays. Level and Endless read those arrays through GameManager.control, and MainMenu is the
/// only builder here that fills them.
/// </summary>
public static class Scenes
{
    const int Trig = 2, UI = 5, Ground = 8, Plr = 9, Foe = 10, Itm = 11, Use = 12, Blt = 13, EBlt = 14;
    /// <summary>
    /// Sets one bit per layer: Mask(0, Ground, Plr) = 1 | 256 | 512 = 769. With no layers the
    /// result is 0.
    /// </summary>
    static int Mask(params int[] layers) => layers.Aggregate(0, (m, l) => m | 1 << l);

    // Prefab assets the levels use; the MainMenu builder makes them (prefabs live outside scenes).
    static GameObject bullet, flash, casing, clip, spark, hole, blood, headBlood, laser, shotLaser, bubble, bar, eBullet, shock, eLaser, smoke, boom, shards, dust, scrape;

    /// <summary>
    /// Only MainMenu and LEVEL ENDLESS have their own builders. Any other name, such as the "LEVEL
    /// 2" that NextLevel loads, is handed to Level together with the scene name.
    /// </summary>
    public static void Register()
    {
        Host.RegisterScene("MainMenu", MainMenu);
        Host.RegisterScene("LEVEL ENDLESS", Endless);
        Host.RegisterOtherScenes(Level);
    }

    // ---- small wiring helpers ----
    static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0, string tag = null, int layer = 0, bool ui = false)
    {
        // UI objects get a RectTransform when they are created.
        var g = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (tag != null) g.tag = tag;
        g.layer = layer;
        // worldPositionStays is false, so the x and y set next are relative to the parent. z is
        // always 0 here.
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y);
        return g;
    }
    /// <summary>
    /// Makes a prefab asset through Host rather than a scene object. The tag is set only when
    /// given, and the layer always.
    /// </summary>
    static GameObject Pre(string name, string tag = null, int layer = 0)
    {
        var g = Host.Prefab(name);
        if (tag != null) g.tag = tag;
        g.layer = layer;
        return g;
    }
    static GameObject Put(GameObject prefab, Transform parent, float x, float y = 0)
    {
        var g = Object.Instantiate(prefab, parent);
        // The clone's name is reset to the prefab's, so Host.Find and "show" can use the plain
        // name.
        g.name = prefab.name;
        g.transform.localPosition = new Vector3(x, y);
        return g;
    }
    static Sprite S(string n) => new Sprite(n);
    /// <summary>
    /// Makes count sprites named with a numeric suffix: Sprites("Old Man") gives "Old Man 0", "Old
    /// Man 1" and "Old Man 2".
    /// </summary>
    static List<Sprite> Sprites(string n, int count = 3) => Enumerable.Range(0, count).Select(i => S(n + " " + i)).ToList();
    static AudioClip A(string n, float length = 0.5f) => new AudioClip(n, length);
    static AudioClip[] Clips(params string[] names) => names.Select(n => A(n)).ToArray();
    /// <summary>
    /// Each sprite is named after its object.
    /// </summary>
    static SpriteRenderer Sr(GameObject g) { var r = g.AddComponent<SpriteRenderer>(); r.sprite = S(g.name); return r; }
    /// <summary>
    /// Listeners are added in the order given.
    /// </summary>
    static UnityEvent Ev(params UnityAction[] calls) { var e = new UnityEvent(); foreach (var c in calls) e.AddListener(c); return e; }
    /// <summary>
    /// The offset is only vertical. With oy = h/2 the box stands on the object's origin: Box(p, 1,
    /// 2, 1) spans y 0 to 2.
    /// </summary>
    static BoxCollider2D Box(GameObject g, float w, float h, float oy = 0, bool trigger = false)
    {
        var b = g.AddComponent<BoxCollider2D>();
        b.size = new Vector2(w, h);
        b.offset = new Vector2(0, oy);
        b.isTrigger = trigger;
        return b;
    }
    static Rigidbody2D Body(GameObject g, float gravity = 1, float mass = 1)
    {
        // Reuses a Rigidbody2D that is already there, such as one added by a component, before
        // adding a new one.
        var rb = g.GetComponent<Rigidbody2D>() ?? g.AddComponent<Rigidbody2D>();
        rb.gravityScale = gravity;
        rb.mass = mass;
        return rb;
    }
    // A LineRenderer fading in and out; with delete it also gives effects a lifetime of about 2.4 * time.
    static TrailFader Fade(GameObject g, float time, bool delete)
    {
        g.AddComponent<LineRenderer>();
        var f = g.AddComponent<TrailFader>();
        f.fadeIn = f.fadeOut = true;
        f.deleteOnFinish = delete;
        f.fadeTime = time;
        // Smoothing is a fifth of the fade time, so time 0.25 gives 0.05.
        f.smoothing = time / 5;
        return f;
    }
    /// <summary>
    /// A short effect prefab: a sprite with a self-deleting fade that lasts 0.25 unless another
    /// life is given.
    /// </summary>
    static GameObject Fx(string n, float life = 0.25f) { var g = Pre(n); Sr(g); Fade(g, life, true); return g; }

    // ---- prefabs ----
    static void MakePrefabs()
    {
        // The effect prefabs are made first, because the bullet, enemy, item and barrel prefabs
        // below, and MainMenu after this, refer to them.
        spark = Fx("Spark"); hole = Fx("Bullet Hole", 2); blood = Fx("Blood"); headBlood = Fx("Headshot Blood");
        flash = Fx("Muzzle Flash", 0.05f); shock = Fx("Shockwave"); smoke = Fx("Summon Smoke", 0.5f);
        shards = Fx("Glass Shards", 1); dust = Fx("Dust"); scrape = Fx("Scrape");
        // Gravity scale 0 lets the bullet fly straight. Its fade deletes it, and its hit effect is
        // the bullet hole made above.
        bullet = Pre("Bullet", null, Blt); Sr(bullet); bullet.AddComponent<TrailRenderer>(); Body(bullet, 0); Fade(bullet, 1, true);
        bullet.AddComponent<Bullet>().hitPrefab = hole;
        casing = Pre("Bullet Casing", null, Blt); Sr(casing); Body(casing); Fade(casing, 0.5f, true);
        clip = Pre("Empty Clip", null, Blt); Sr(clip); Body(clip); Fade(clip, 0.5f, true);
        laser = Pre("Laser Sight"); laser.AddComponent<LineRenderer>();
        shotLaser = Pre("Shot Laser"); Fade(shotLaser, 0.1f, true);
        eLaser = Pre("Enemy Laser"); Fade(eLaser, 0.2f, true);
        bubble = Pre("Speech Bubble");
        // The text sits two levels down, under the animated Bubble child, and SpeechBubble.text
        // points straight at it.
        var inner = Go("Bubble", bubble.transform, 0, 0, null, UI, true);
        inner.AddComponent<Animator>();
        bubble.AddComponent<SpeechBubble>().text = Go("Text", inner.transform, 0, 0, null, UI, true).AddComponent<TextMeshProUGUI>();
        bar = Pre("Health Bar"); Sr(bar);
        eBullet = Pre("Enemy Bullet", "EnemyBullet", EBlt); Sr(eBullet); Body(eBullet, 0);
        var ec = eBullet.AddComponent<CircleCollider2D>(); ec.radius = 0.2f; ec.isTrigger = true;
        // The enemy bullet hits default, Ground and Player layers: mask 769.
        var eb = eBullet.AddComponent<EnemyBullet>(); eb.speed = 1000; eb.layerMask = Mask(0, Ground, Plr);
        Sr(Go("Enemy Bullet Glow", eBullet.transform));
        boom = Pre("Explosion"); Sr(boom); Fade(boom, 0.5f, true);
        var ex = boom.AddComponent<Explosion>();
        // The damage falloff curve is linear from (0, 0) to (1, 1).
        ex.explosionForce = 1000; ex.explosionRadius = 5; ex.damage = 50; ex.damageDissapation = AnimationCurve.Linear(0, 0, 1, 1);
    }

    static GameObject ItemP(string n, Item.ItemType type, int id, int sound)
    {
        // Items sit on the Item layer with a 2 x 1.5 trigger box centred on the origin.
        var g = Pre(n, "Item", Itm); Sr(g); Box(g, 2, 1.5f, 0, true);
        var i = g.AddComponent<Item>();
        // id is the item's index within its GameManager array, and sound indexes
        // Player2D.itemSounds. Each item gets three sprites.
        i.type = type; i.id = id; i.sound = sound; i.itemName = n; i.sprites = Sprites(n); i.instantiated = true;
        return g;
    }

    static EnemyAttack At(string n, Enemy.AttackType type, float delay, float damage, GameObject prefab, float speed = 0)
        => new EnemyAttack { name = n, type = type, delayAmount = delay, animationDelay = 0.2f, damage = damage, prefab = prefab, speed = speed };

    static GameObject EnemyP(string n, int id, int health, float speed, float h, params EnemyAttack[] attacks)
    {
        // The body box spans y 0 to h. For the rat, with h 0.6, the head box is centred at 0.9.
        var g = Pre(n, "Enemy", Foe); Sr(g); Box(g, 0.6f, h, h / 2);
        Box(Go(n + " Head", g.transform, 0, h + 0.3f, "Head", Foe), 0.8f, 0.6f);  // child(0): the head
        var e = g.AddComponent<Enemy>();  // adds HealthBar, AudioSource, Rigidbody2D, Animator
        // Two AudioSources are added next to the one Enemy adds.
        g.AddComponent<AudioSource>(); g.AddComponent<AudioSource>();
        // This relies on the HealthBar that Enemy added.
        g.GetComponent<HealthBar>().healthPrefab = bar;
        e.id = id; e.instantiated = true; e.health = health; e.damage = 1; e.headshotMultiplier = 3;
        e.detectionRange = 12; e.FOV = 90; e.idleAreaMin = -5; e.idleAreaMax = 5;
        // pathMask leaves out the Player layer, while coverMask and layerMask include it.
        e.coverMask = Mask(0, Ground, Plr, Use); e.ground = Mask(Ground); e.layerMask = Mask(Ground, Plr); e.pathMask = Mask(0, Ground, Use);
        // The ray origin sits 0.1 below the top of the body, and movement speed is horizontal
        // only.
        e.raycastOffset = new Vector3(0, h - 0.1f); e.speed = new Vector2(speed, 0);
        e.shot = Go(n + " Shot", g.transform, 0.6f, h - 0.2f).transform; e.shotDirection = new Vector3(0, 100);
        e.bloodHitPrefab = blood; e.spawnPrefab = smoke; e.attacks = attacks;
        e.deathSound = A(n + " Death"); e.headShotSound = A("Headshot"); e.hurtSound = Clips(n + " Hurt 1", n + " Hurt 2");
        e.footstepSounds = Clips("Step Inside", "Step Outside", "Step Metal");
        return g;
    }

    static Gun G(string n, Gun.GunType type, int damage, int perClip, float rate, float reload, System.Action<Gun> more = null)
    {
        // All three fire-rate fields start at rate. The bullet, flash, clip and casing prefabs
        // come from MakePrefabs, so it must have run first.
        var g = new Gun
        {
            gunName = n, type = type, damage = damage, ammoPerClip = perClip, fireRate = rate, maxFireRate = rate, currentFireRate = rate, reloadTime = reload,
            itemSprite = S(n), ammoSprite = S(n + " Bullet"), clipSprite = S(n + " Clip"), shotSound = A(n + " Shot"), noAmmoSound = A("Dry Fire"),
            reloadSound = A(n + " Reload"), startReloadSound = A(n + " Reload Start"), endReloadSound = A(n + " Reload End"),
            bulletPrefab = bullet, muzzleFlashPrefab = flash, clipPrefab = clip, bulletCasingPrefab = casing
        };
        // The optional callback adjusts fields after the defaults, for example to clear clipPrefab
        // or raise maxFireRate.
        more?.Invoke(g);
        return g;
    }
    static Melee Me(string n, int rays, int ark, int damage, float delay)
        => new Melee { meleeName = n, itemSprite = S(n), rayAmount = rays, rayArk = ark, damage = damage, delay = delay, hitSound = A(n + " Hit"), missSound = A(n + " Swing") };
    static Difficulty Dif(string n, float dmg, float hp, float speed, float playerSpeed, int heal, bool cap, bool discard, bool slow)
        => new Difficulty { name = n, enemyDamageMultiplier = dmg, enemyHealthMultiplier = hp, enemySpeedMultiplier = speed, playerSpeedMultiplier = playerSpeed,
            healthPerHeal = heal, useHealthCap = cap, discardBullets = discard, aimingSlowsPlayer = slow };
    /// <summary>
    /// Each call builds a new instance, so gm.difficulty and the Normal entry in gm.difficulties
    /// are separate objects with equal values.
    /// </summary>
    static Difficulty Normal() => Dif("Normal", 1, 1, 1, 1, 50, true, false, false);

    static DialogBranch Br(string answer, string lines, int rep = 0, bool input = true, bool action = false, params DialogBranch[] branches)
        => new DialogBranch { answer = answer, dialog = lines.Split('|').ToList(), rep = rep, usePlayerInput = input, doAction = action, branches = branches.ToList() };
    static DialogGenerator Talker(GameObject g, DialogBranch d)
    {
        var t = g.AddComponent<DialogGenerator>();
        // Both dialog and currentDialog start as the same root branch, and the bubble appears 2.5
        // above the speaker.
        t.dialog = t.currentDialog = d; t.speechBubblePrefab = bubble; t.offset = new Vector3(0, 2.5f);
        return t;
    }

    // ---- MainMenu ----
    static void MainMenu()
    {
        // Prefabs come first because everything below refers to them.
        MakePrefabs();
        var gmo = Go("GameManager");
        var gm = gmo.AddComponent<GameManager>();
        var volume = gmo.AddComponent<PostProcessVolume>();
        volume.profile = new PostProcessProfile("Post Processing");
        volume.profile.AddSettings<Vignette>(); volume.profile.AddSettings<Bloom>(); volume.profile.AddSettings<ColorGrading>();
        gm.postProcessing = volume;
        var sting = gmo.AddComponent<AudioSource>(); sting.clip = A("Death Sting", 2);
        gm.onDie = Ev(sting.Play);
        var semi = Gun.GunType.SemiAutomatic; var auto = Gun.GunType.Automatic;
        // Order matters: gunPrefabs below takes ids from these positions, and Level places
        // gunPrefabs[0] (Pistol) and gunPrefabs[2] (Rifle).
        gm.guns = new[]
        {
            G("Pistol", semi, 15, 8, 5, 1.2f),
            G("Shotgun", semi, 10, 6, 1.5f, 0.5f, g => { g.bulletAmount = 6; g.spread = 8; g.reloadPerBullet = true; g.volume = 1.5f; }),
            G("Rifle", auto, 12, 30, 10, 2, g => g.spread = 2),
            G("Revolver", semi, 40, 6, 2, 0.4f, g => { g.reloadPerBullet = true; g.clipPrefab = null; }),
            G("Double Barrel", semi, 12, 2, 3, 0.6f, g => { g.bulletAmount = 5; g.burstAmount = 2; g.spread = 10; g.reloadPerBullet = true; }),
            G("Burst Rifle", semi, 14, 24, 12, 2, g => g.burstAmount = 3),
            G("Sniper", semi, 100, 5, 1, 3, g => { g.laserSight = true; g.continueChance = 0.5f; g.maxContinues = 2; g.spread = 0; g.bulletVelocity = 40000; }),
            G("SMG", auto, 8, 25, 8, 1.5f, g => { g.adaptiveFireRate = true; g.maxFireRate = 16; g.fireRateSpeed = 0.2f; g.volume = 0.6f; }),
            G("Minigun", auto, 10, 100, 20, 4, g => g.spread = 4),
            G("Laser Rifle", auto, 20, 50, 6, 2.5f, g => { g.laserSight = true; g.volume = 0.4f; g.clipPrefab = null; g.bulletCasingPrefab = null; }),
        };
        gm.melees = new[] { Me("Knife", 6, 90, 20, 0.4f), Me("Bat", 8, 120, 35, 0.8f), Me("Machete", 8, 100, 30, 0.6f) };
        gm.difficulties = new[] { Dif("Easy", 0.5f, 0.75f, 0.8f, 1.2f, 75, false, false, false), Normal(), Dif("Hard", 1.5f, 1.5f, 1.2f, 0.9f, 25, true, true, true) };
        gm.difficulty = Normal();

        // item sounds (Player2D.itemSounds): 0 pick up, 1 keys, 2 weapon, 3 heal
        string[] pickups = { "Key", "Special Key", "Ammo", "Shells", "Ammo Box", "Ammo Crate", "Bandage", "First Aid Kit" };
        // The sound index follows position: 0 and 1 give 1, 2 to 5 give 2, 6 and 7 give 3. So
        // "Ammo Box" at index 4 gets sound 2.
        gm.pickupPrefabs = pickups.Select((n, i) => ItemP(n, Item.ItemType.Pickup, i, i < 2 ? 1 : i < 6 ? 2 : 3)).ToArray();
        gm.itemPrefabs = new[] { ItemP("Candle", Item.ItemType.Item, 0, 0), ItemP("Medkit", Item.ItemType.Item, 1, 3) };
        gm.gunPrefabs = gm.guns.Select((g, i) => ItemP(g.gunName, Item.ItemType.Gun, i, 2)).ToArray();
        gm.meleePrefabs = gm.melees.Select((m, i) => ItemP(m.meleeName, Item.ItemType.Melee, i, 2)).ToArray();
        // The endless mode gets indexes 5, 6 and 7: Ammo Crate, Bandage and First Aid Kit.
        gm.endlessModeItemPrefabs = new[] { gm.pickupPrefabs[5], gm.pickupPrefabs[6], gm.pickupPrefabs[7] };

        // The rat is built before the zombie because the zombie's Summon attack spawns the rat
        // prefab.
        var rat = EnemyP("Rat", 1, 20, 7, 0.6f, At("Bite", Enemy.AttackType.Melee, 0.8f, 5, null));
        var zombie = EnemyP("Zombie", 0, 100, 5, 1.6f,
            At("Spit", Enemy.AttackType.Projectile, 2, 5, eBullet, 2), At("Claw", Enemy.AttackType.Melee, 1, 10, null),
            At("Stomp", Enemy.AttackType.Area, 3, 15, shock), At("Summon", Enemy.AttackType.Spawn, 6, 0, rat),
            At("Beam", Enemy.AttackType.Laser, 4, 20, eLaser));
        var z = zombie.GetComponent<Enemy>(); z.attackOnDeath = true; z.onDeathAttack = 4;
        // Positions match the ids: zombie 0, rat 1. Level places enemyPrefabs[0], the zombie.
        gm.enemyPrefabs = new[] { zombie, rat };

        // The boss body is a 2 x 3 trigger spanning y 0 to 3, with the head trigger just above it
        // at 3.3.
        var bp = Pre("Boss", "Boss", Foe); Sr(bp); Box(bp, 2, 3, 1.5f, true);
        Box(Go("Boss Head", bp.transform, 0, 3.3f, "Head", Foe), 1, 0.6f, 0, true);
        var boss = bp.AddComponent<Boss>();  // adds HealthBar, AudioSource
        boss.health = 200; boss.id = 0; boss.instantiated = true; boss.headshotMultiplier = 3; boss.headShotSound = A("Boss Headshot");
        // The boss's health bar is raised to 4 to clear its taller body.
        bp.GetComponent<HealthBar>().healthPrefab = bar; bp.GetComponent<HealthBar>().offset = new Vector3(0, 4);

        var barrel = Pre("Barrel", "Destroyable"); Sr(barrel); Box(barrel, 1, 1.6f, 0.8f, true);
        var d = barrel.AddComponent<Destroyable>();
        // The prefab's onDestroy calls this prefab component's Explode. Level rebinds the event on
        // its placed instance.
        d.health = 30; d.id = 1; d.instantiated = true; d.layerMask = Mask(0, Plr, Foe); d.instantiatePrefab = boom; d.onDestroy = Ev(d.Explode);
        barrel.GetComponent<HealthBar>().healthPrefab = bar;
        gm.bossPrefabs = new[] { bp };
        gm.destroyablePrefabs = new[] { barrel };
        gm.entityPrefabs = new[] { bp, barrel };

        // Mass is 5. The solid 1 x 1 box sits on the origin, and the 2.5 x 4 trigger spans y -3 to
        // 1.
        var crate = Pre("Crate", "Throwable", Use); Sr(crate); Body(crate, 1, 5); Box(crate, 1, 1, 0.5f); Box(crate, 2.5f, 4, -1, true);
        var th = crate.AddComponent<Throwable>(); th.sprites = Sprites("Crate"); th.instantiated = true; th.id = 1;
        var cs = crate.AddComponent<CollisionSound>();  // adds AudioSource
        cs.threshold = 2; cs.hitSound = A("Crate Hit"); cs.slideSound = A("Crate Slide"); cs.hitPrefab = dust; cs.slidePrefab = scrape; cs.slideChance = 0.2f;
        gm.throwablePrefabs = new[] { crate };
        var chair = Pre("Chair"); Sr(chair);
        var cp = chair.AddComponent<ObjectPos>(); cp.instantiated = true;
        gm.objectPrefabs = new[] { chair, crate };
        var sign = Pre("Sign", null, Trig); Sr(sign); Box(sign, 3, 2, 1, true);
        // The sign's dialog starts from its trigger box, which sits on the Ignore Raycast layer.
        Talker(sign, Br("", "Keep out!")).useTrigger = true;
        gm.dialogPrefabs = new[] { sign };

        var so = Go("SoundManager");
        var ambience = so.AddComponent<AudioSource>();
        // The ambience AudioSource is added before the SoundManager on the same object.
        var sm = so.AddComponent<SoundManager>();
        // Level's SoundArea builds its snapshot from this mixer through SoundManager.sound.
        sm.mixer = new AudioMixer("Mixer");
        sm.outsideSnapshot = new AudioMixerSnapshot("Outside", sm.mixer);
        sm.clips = Clips("Inside Ambience", "Outside Ambience", "Cave Ambience").ToList();
        // soundIndex and the playing clip are both set to entry 1, Outside Ambience, so they agree
        // at start.
        sm.soundIndex = 1; ambience.clip = sm.clips[1];
        var mo = Go("MusicManager");
        mo.AddComponent<AudioSource>(); mo.AddComponent<AudioSource>();
        mo.AddComponent<MusicManager>().tracks = new List<AudioClip> { A("Track 1", 3), A("Track 2", 4) };
        var menu = Go("Main Menu", null, 0, 0, null, UI, true);
        // The chained assignment gives the GameManager and the MainMenuManager the same Animator.
        gm.mainMenuAnim = menu.AddComponent<MainMenuManager>().mainMenuAnim = menu.AddComponent<Animator>();

        var set = Go("Settings", null, 0, 0, null, UI, true).transform;
        var smm = set.gameObject.AddComponent<SettingsMenuManager>();
        GameObject W(string n) => Go(n, set, 0, 0, null, UI, true);
        // Each toggle is a text label under Settings, kept in this order.
        smm.toggles = new[] { "Vignette", "Bloom", "Disable Click To Aim", "Color Grading", "Show Ammo As Clips", "Show Screen Blood", "Dynamic Difficulty", "Debug Commands", "Permanence Deletion" }
            .Select(n => W(n + " Toggle").AddComponent<TextMeshProUGUI>()).ToArray();
        // Each local function call captures its own name, so every slider reports its own name to
        // SlideValue and ignores the value. The input field and dropdowns below work the same way.
        Slider Sl(string n) { var s = W(n + " Slider").AddComponent<Slider>(); s.onValueChanged.AddListener(_ => smm.SlideValue(n)); return s; }
        smm.sliders = new[] { Sl("Brightness"), Sl("Master Volume"), Sl("Music Volume") };
        var input = W("Pixel Light Count Input").AddComponent<TMP_InputField>();
        input.onEndEdit.AddListener(_ => smm.InputValue("Pixel Light Count"));
        smm.inputs = new[] { input };
        TMP_Dropdown Dd(string n) { var dd = W(n + " Dropdown").AddComponent<TMP_Dropdown>(); dd.onValueChanged.AddListener(_ => smm.DropdownValue(n)); return dd; }
        smm.dropdowns = new[] { Dd("Health"), Dd("Difficulty") };
    }

    // ---- the parts every level has ----
    static GameObject MakePlayer(float x)
    {
        var p = Go("Player", null, x, 0, "Player", Plr);
        // The 1 x 2 box spans y 0 to 2 from the feet.
        Body(p); Box(p, 1, 2, 1);
        var pl = p.AddComponent<Player2D>();  // adds Animator
        p.AddComponent<CharacterController2D>();
        for (int i = 0; i < 3; i++) p.AddComponent<AudioSource>();  // 0 effects, 1 footsteps, 2 gun
        var arms = Go("Arms", p.transform, 0, 1.2f);
        pl.arms = arms.transform;
        // The three held items are children of Arms, half a unit out, and start inactive.
        pl.items = new[] { "Held Candle", "Held Gun", "Held Medkit" }.Select(n => { var i = Go(n, arms.transform, 0.5f); Sr(i); i.SetActive(false); return i.transform; }).ToArray();
        pl.shot = Go("Shot", arms.transform, 0.9f).transform;
        pl.laserPrefab = laser; pl.shotLaserPrefab = shotLaser; pl.hitPrefab = spark; pl.textPrefab = bubble; pl.enemyHitPrefab = blood; pl.enemyHeadshotPrefab = headBlood;
        pl.equipped = -1;
        // Mask value: 1 | 256 | 1024 | 16384 = 17665.
        pl.layerMask = Mask(0, Ground, Foe, EBlt);  // not the player itself, items, triggers, doors or bullets
        pl.itemSounds = Clips("Pick Up", "Keys", "Weapon Pick Up", "Heal Pick Up");
        pl.noteSounds = Clips("Paper", "Paper Crumple");
        pl.dialogSounds = Clips("Voice Low", "Voice High");
        pl.footstepSounds = Clips("Step Inside", "Step Outside", "Step Metal");
        // The camera rides on the player (the stand-in's virtual cameras don't move the main camera).
        var cam = Go("Main Camera", p.transform, 0, 0, "MainCamera");
        // The camera sits 1.2 up and 10 back, so the player stays in view.
        cam.transform.localPosition = new Vector3(0, 1.2f, -10);
        var c = cam.AddComponent<Camera>();
        // An orthographic size of 5 shows 10 units of height, rendered into a 480 x 270 texture.
        c.orthographic = true; c.orthographicSize = 5; c.targetTexture = new RenderTexture("Game View", 480, 270);
        Go("Pixel Camera", cam.transform).AddComponent<Camera>().orthographic = true;
        return p;
    }

    /// <summary>
    /// Builds the HUD under one GUI object and wires GameGuiManager's fields to its children. It
    /// needs the player so the virtual cameras and the marker can follow it.
    /// </summary>
    static void Gui(GameObject player)
    {
        var gui = Go("GUI", null, 0, 0, null, UI, true);
        var t = gui.transform;
        gui.AddComponent<Animator>();
        var mm = gui.AddComponent<MenuManager>();
        var g = gui.AddComponent<GameGuiManager>();
        GameObject W(string n, Transform p = null) => Go(n, p ?? t, 0, 0, null, UI, true);
        Image Img(string n, Transform p = null) { var i = W(n, p).AddComponent<Image>(); i.sprite = S(n); return i; }
        TextMeshProUGUI Txt(string n, Transform p = null) => W(n, p).AddComponent<TextMeshProUGUI>();
        g.health = Img("Health"); g.health2 = Img("Health Ring"); g.damage = Img("Screen Blood"); g.healSprite = S("Heal Icon");
        g.noteSprites = Sprites("Note Paper", 2); g.itemSprites = new List<Sprite> { S("Candle Icon"), S("Gun Icon"), S("Medkit Icon") };
        g.ammoText = Txt("Ammo Text"); g.ammoInClipText = Txt("Clip Text"); g.keysText = Txt("Keys Text"); g.specialKeysText = Txt("Special Keys Text");
        g.repText = Txt("Reputation Text"); g.timerText = Txt("Timer Text"); g.levelText = Txt("Level Text");
        g.item = Img("Item Icon"); g.itemBullet = Img("Bullet Icon"); g.itemClip = Img("Clip Icon"); g.dark = Img("Dark");
        g.answers = Enumerable.Range(1, 4).Select(i => Txt("Answer " + i)).ToList();
        g.progressSlider = W("Progress Slider").AddComponent<Slider>();
        var pause = W("Pause Menu");
        Txt("Paused Text", pause.transform).text = "PAUSED";
        // Each menu is filled while active, then switched off, so it starts hidden.
        pause.SetActive(false);
        var note = W("Note Menu");
        Img("Note Paper", note.transform);  // child(0)
        g.noteTitleText = Txt("Note Title", note.transform); g.noteBodyText = Txt("Note Body", note.transform);
        note.SetActive(false);
        g.PauseMenu = pause; g.note = note;
        // MenuManager gets the menus in this order: pause, then note.
        mm.menus = new[] { pause, note };
        var cams = Go("Cameras", t);
        g.cameraParent = cams.transform;
        foreach (var n in new[] { "CM Normal", "CM Aim", "CM Dialog" })
        {
            var v = Go(n, cams.transform).AddComponent<CinemachineVirtualCamera>();
            // CM Normal has priority 10 and the others 9, so the normal camera leads at start.
            v.Follow = player.transform; v.Priority = n == "CM Normal" ? 10 : 9;
        }
        var marker = W("Player Marker").AddComponent<UIFollowObject>();
        marker.target = player.transform; marker.follow = true; marker.multiplier = 1;
        Sr(marker.gameObject);
    }

    static void Floor(string n, float x0, float x1, int footstep = -1)
    {
        // Centred between x0 and x1 with its centre at -0.5 and height 1, so the top surface is y
        // 0. Floor("Metal Floor", 28, 42) is centred at 35 and is 14 wide.
        var g = Go(n, null, (x0 + x1) / 2, -0.5f, "Ground", Ground);
        Box(g, x1 - x0, 1);
        Sr(g).size = new Vector2(x1 - x0, 1);
        // The default footstep of -1 adds no override.
        if (footstep >= 0) g.AddComponent<FootstepSoundOverride>().id = footstep;
    }
    /// <summary>
    /// Centred at y 5 and 10 high, so the wall spans 0 to 10.
    /// </summary>
    static void Wall(string n, float x) { var w = Go(n, null, x, 5, null, Ground); Box(w, 1, 10); Sr(w); }

    static Door MakeDoor(Transform env, string n, float x, bool blast = false)
    {
        var g = Go(n, env, x, 0, "Door", Use);
        Sr(g);
        // Both branches assign to a Door variable, so BlastDoor is a Door, and the settings below
        // apply to either kind.
        var d = blast ? g.AddComponent<BlastDoor>() : g.AddComponent<Door>();  // adds AudioSource
        Box(g, 3, 2, 1, true); Box(g, 0.5f, 3, 1.5f);  // the trigger the player walks into, the solid door
        // The dark part sits 3 to the side and 1 up.
        d.dark = Go(n + " Dark", g.transform, 3, 1); Sr(d.dark);
        // The door sounds are in the order open, locked, blocked.
        d.sprites = Sprites(n); d.sounds = Clips("Door Open", "Door Locked", "Door Blocked").ToList();
        return d;
    }

    // ---- LEVEL ENDLESS ----
    static void Endless()
    {
        // This reads the prefab arrays filled by MainMenu's builder.
        var gm = GameManager.control;
        Gui(MakePlayer(0));
        Floor("Ground", -35, 35); Wall("Wall West", -35); Wall("Wall East", 35);
        var ws = Go("Wave Spawner").AddComponent<WaveSpawner>();
        foreach (var x in new[] { -20, -10, 10, 20 })
        {
            var s = Go("Enemy Spawner " + x, ws.transform, x).AddComponent<EnemySpawner>();
            // Only the outer spawners, at ±20, get double health: Abs(-20) is 20, which gives 2,
            // while ±10 gives 1.
            s.cooldown = 300; s.spawnPrefab = smoke; s.healthMultiplier = System.Math.Abs(x) == 20 ? 2 : 1;
        }
        var e = Go("Environment").transform;
        e.gameObject.AddComponent<EnvironmentLoader>();
        // A Pistol, a Knife and Ammo are placed 0.75 above the ground.
        Put(gm.gunPrefabs[0], e, 4, 0.75f); Put(gm.meleePrefabs[0], e, -4, 0.75f); Put(gm.pickupPrefabs[2], e, 7, 0.75f);
    }

    // ---- LEVEL TUTORIAL and every other level ----
    // x: -90 Rock, -70 Bottle, -60 Door Blast, -45 Zombie, -37 Door Cell, -30 Dead Boss, -25 Waterfall, -20 Guard (+Parrot),
    // -15 Lamp, -10 Sound Area, -5 Note, -3 Steel Plate (above), -2 Chair, 0 Player, 5 Key, 10 Door Locked,
    // 15 Special Key, 20 Door Special, 25 Candle, 28..42 Metal Floor, 30 Pistol, 35 Ammo, 40 Knife, 45 Old Man,
    // 50 Door Plain, 55 Trigger Event, 60 Medkit, 65 Bandage, 70 Crate (on a shelf), 75 Barrel, 80 Rifle,
    // 85 Bat, 90 Ammo Box, 95 Boss, 100 Door Boss, 110 Next Level, 140 Wall East.
    static void Level(string scene)
    {
        var gm = GameManager.control;
        // The player is built before Gui, which follows it.
        var player = MakePlayer(0);
        Gui(player);
        Floor("Metal Floor", 28, 42, 2);  // before Ground so the footstep ray meets it first
        // The ground runs from -100 to 150, and only its east end is walled.
        Floor("Ground", -100, 150);
        Wall("Wall East", 140);
        var e = Go("Environment").transform;
        e.gameObject.AddComponent<EnvironmentLoader>();

        // Doors and dialogs first: EnvironmentLoader finds them again by sibling index.
        var locked = MakeDoor(e, "Door Locked", 10); locked.locked = true;
        // The special door needs both flags: it is locked and needs the special key.
        var special = MakeDoor(e, "Door Special", 20); special.locked = special.special = true;
        var plain = MakeDoor(e, "Door Plain", 50);
        // This door opens only once the boss is dead.
        MakeDoor(e, "Door Boss", 100).requireDeadBoss = true;
        // The blast door starts disabled.
        MakeDoor(e, "Door Blast", -60, true).disabled = true;
        MakeDoor(e, "Door Cell", -37);  // the zombie bumps it open when it chases the player

        var man = Go("Old Man", e, 45, 0, "Interactable", Use); Sr(man); Box(man, 3, 2, 1, true);
        var anim = man.AddComponent<Animator>();
        var it = man.AddComponent<Interactable>();
        // Interacting plays the Animator's "Wave" trigger.
        it.sprites = Sprites("Old Man"); it.sound = 0; it.onInteract = Ev(() => anim.SetTrigger("Wave"));
        // The root branch takes player input and does an action; Yes adds 5 reputation and No
        // takes 5. The action opens the plain door, which is why that door is made first.
        Talker(man, Br("", "Hello, stranger.|Help me?", 0, true, true,
            Br("Yes", "Bless you!", 5), Br("No", "Begone then.", -5), Br("Who are you?", "Just an old man."), Br("Bye", "Farewell.")))
            .action = Ev(() => plain.Open(false));
        var guard = Go("Guard", e, -20, 0, null, Trig); Sr(guard); Box(guard, 3, 2, 1, true);
        var parrot = Go("Parrot", e, -21, 2.5f); Sr(parrot);
        var gt = Talker(guard, Br("", "Halt! Who goes there?", 0, false));
        // The guard's dialog runs without player input, and then hands over to the parrot's dialog
        // through next.
        gt.useTrigger = true; gt.next = Talker(parrot, Br("", "Squawk!"));
        var db = Go("Dead Boss", e, -30, 0, "DeadBoss"); Sr(db); Box(db, 1.5f, 2, 1, true);
        db.AddComponent<Animator>(); db.AddComponent<AudioSource>();
        var eyes = Go("Dead Boss Eyes", db.transform, 0, 1.6f); eyes.AddComponent<Animator>(); Sr(eyes);
        Talker(db, Br("", "Please... spare me.")).useTrigger = true;
        // The dialog and sound used when the dead boss dies.
        var dead = db.AddComponent<DeadBoss>(); dead.dieDialog = Br("", "Why...?"); dead.dieSound = A("Boss Death");

        // Items (two of each type), enemies and entities: prefab instances.
        Put(gm.pickupPrefabs[0], e, 5, 0.75f); Put(gm.pickupPrefabs[1], e, 15, 0.75f); Put(gm.pickupPrefabs[2], e, 35, 0.75f);
        // Index 6 is Bandage and index 4 is Ammo Box.
        Put(gm.pickupPrefabs[6], e, 65, 0.75f); Put(gm.pickupPrefabs[4], e, 90, 0.75f);
        // Candle and Medkit.
        Put(gm.itemPrefabs[0], e, 25, 0.75f); Put(gm.itemPrefabs[1], e, 60, 0.75f);
        // Pistol and Rifle.
        Put(gm.gunPrefabs[0], e, 30, 0.75f); Put(gm.gunPrefabs[2], e, 80, 0.75f);
        // Knife and Bat.
        Put(gm.meleePrefabs[0], e, 40, 0.75f); Put(gm.meleePrefabs[1], e, 85, 0.75f);
        // Index 0 is the zombie prefab.
        Put(gm.enemyPrefabs[0], e, -45);
        Put(gm.bossPrefabs[0], e, 95);
        var barrel = Put(gm.destroyablePrefabs[0], e, 75).GetComponent<Destroyable>();
        // This binds the event to the placed barrel's own Explode rather than to the prefab's.
        barrel.onDestroy = Ev(barrel.Explode);
        Put(gm.objectPrefabs[0], e, -2);
        // The shelf is 0.2 thick and centred at 2.6, so its top is 2.7. The crate placed at 2.7
        // has its solid box spanning 2.7 to 3.7, resting on it.
        var shelf = Go("Shelf", e, 70, 2.6f); Box(shelf, 2.5f, 0.2f); Sr(shelf);
        Put(gm.throwablePrefabs[0], e, 70, 2.7f);

        var note = Go("Note", e, -5, 0.75f, "Note", Trig); Sr(note); Box(note, 1.5f, 1.5f, 0, true);
        var n = note.AddComponent<Note>(); n.title = "Diary"; n.body = "Day 1: the door is locked.\nThe key is near."; n.sprites = Sprites("Note", 2); n.id = 0;
        var area = Go("Sound Area", e, -10, 1, "SoundArea", Trig); Box(area, 4, 2, 0, true);
        // Clip index 0 is Inside Ambience in the SoundManager's clip list.
        var sa = area.AddComponent<SoundArea>(); sa.clipIndex = 0; sa.snapshot = new AudioMixerSnapshot("Inside", SoundManager.sound.mixer);
        var te = Go("Trigger Event", e, 55, 1, null, Trig);
        var tev = te.AddComponent<TriggerEvent>();  // adds CircleCollider2D
        // This uses the CircleCollider2D that TriggerEvent added.
        var tc = te.GetComponent<CircleCollider2D>(); tc.isTrigger = true; tc.radius = 1;
        te.AddComponent<AudioSource>().clip = A("Click");
        tev.delay = 0.5f; tev.playSoundOnTrigger = true; tev.enterVolume = 1; tev.enterPitch = 1; tev.exitVolume = 0.5f; tev.exitPitch = 0.8f;
        // Entering closes the plain door and leaving opens it again.
        tev.onEnter = Ev(plain.Close); tev.onExit = Ev(() => plain.Open(false));
        var next = Go("Next Level", e, 110, 1, null, Trig); Box(next, 2, 2, 0, true);
        // "LEVEL 2" has no builder of its own, so Level builds it.
        next.AddComponent<NextLevel>().level = "LEVEL 2";
        // The plate spans y 2.5 to 6 above the chair.
        var plate = Go("Steel Plate", e, -3, 4.25f, "Untouchable"); Box(plate, 0.5f, 3.5f); Sr(plate);

        // One object with each helper.
        var bg = Go("Background", e);
        // localPosition is set again to add depth, since Go always sets z to 0: the hills sit at z
        // -1 and the trees at -0.5.
        var far = Go("Far Hills", bg.transform, 0, 3); far.transform.localPosition = new Vector3(0, 3, -1); Sr(far);
        var near = Go("Near Trees", bg.transform, 0, 1); near.transform.localPosition = new Vector3(0, 1, -0.5f); Sr(near);
        var px = bg.AddComponent<Parallaxing>(); px.layers = new[] { far.transform, near.transform }; px.smoothing = 1;
        var shake = Go("Camera Shake", e).AddComponent<Noise>();
        shake.positionShakeAmount = new Vector3(0.3f, 0.3f, 0); shake.rotationShakeAmount = new Vector3(0, 0, 1);
        var pixel = Go("Pixel Sign", e, 2.37f, 4.21f); Sr(pixel); pixel.AddComponent<RoundPos>().amount = new Vector3(0.5f, 0.5f, 0.5f);
        var banner = Go("Banner", e, 48, 3.5f); Sr(banner).size = new Vector2(4, 1);
        var trim = Go("Banner Trim", banner.transform, 0, -0.6f); Sr(trim); trim.AddComponent<TiledChild>().x = true;
        // With delete false the beam stays after fading, and it also changes size.
        var beam = Go("Light Beam", e, 60, 3); Fade(beam, 1, false).changeSize = true;
        var fall = Go("Waterfall", e, -25, 3); fall.AddComponent<MeshRenderer>();
        var ts = fall.AddComponent(typeof(Player2D).Assembly.GetType("TextureScaleChange"));  // the class is internal to the game
        // The values are boxed floats, so each named field must be a float for SetValue to accept
        // it.
        foreach (var (f, v) in new[] { ("x", 3f), ("y", 2f), ("framesPerSecond", 10f) }) ts.GetType().GetField(f).SetValue(ts, v);
        var clock = Go("Clock", e, 45, 4.5f); Sr(clock); clock.AddComponent<Turn>().speed = 6;
        var cross = Go("Crosshair", e); Sr(cross); cross.AddComponent<MousePos>().multiplier = 0.25f;
        var lamp = Go("Lamp", e, -15, 3); Sr(lamp); Body(lamp, 0);
        // Distance 20, and the camera size is taken into account.
        var op = lamp.AddComponent<Optimiser>(); op.useCameraSize = true; op.distance = 20;
        // The arrow looks only at the Enemy layer: mask 1024.
        var arrow = Go("Enemy Arrow", e, 0, 1); Sr(arrow); arrow.AddComponent<EnemyArrow>().enemyMask = Mask(Foe);
        var chime = Go("Wind Chime", e, -8, 4); Sr(chime); chime.AddComponent<RandomSound>().soundsToChoose = Clips("Chime 1", "Chime 2", "Chime 3");
        var fan = Go("Fan", e, 52, 3.5f); Sr(fan); fan.AddComponent<Animator>(); fan.AddComponent<AudioSource>().clip = A("Fan Hum", 2);
        var sv = fan.AddComponent<SpeedVariator>(); sv.min = 0.8f; sv.max = 1.2f; sv.parameter = "Speed";
        var bottle = Go("Bottle", e, -70, 10); Sr(bottle); Body(bottle); Box(bottle, 0.3f, 0.6f, 0.3f);
        // The bottle starts at y 10, falls under gravity, and smashes into shards once past the
        // threshold.
        var br = bottle.AddComponent<CollisionBreak>(); br.smashThreshold = 5; br.smashPrefab = shards;
        var rock = Go("Rock", e, -90, 0, null, Ground);
        rock.AddComponent<PolygonMesh2D>().zPosition = 0;  // adds PolygonCollider2D, MeshRenderer, MeshFilter
        // Five points outline the rock: a 6-wide base rising to a peak at y 6.
        rock.GetComponent<PolygonCollider2D>().points = new[] { new Vector2(-3, 0), new Vector2(3, 0), new Vector2(2, 4), new Vector2(0, 6), new Vector2(-2, 4) };
    }
}
