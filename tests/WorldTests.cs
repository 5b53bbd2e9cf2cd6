/*
 * Exercises the level's objects instead of the player's controls: doors, dialog, enemy and boss
 * behaviour, endless waves, explosions, trigger events, sounds, visual helpers and mesh geometry.
 * Most tests start from NewGame, place the player with At, advance time through Run and then read
 * component state, speech bubble and UI texts, audio clips or the log. The Zombie helper rewrites
 * the scene zombie's attacks from the enemy prefab so each attack can be tested alone, and Endless
 * loads the endless level. Area gives the polygon and triangle areas that the geometry tests
 * compare.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Doors, interact and dialog, enemy AI, hurt and death, enemy bullets, enemy arrow,
// boss, dead boss, endless waves, destroyables and explosions, trigger events, breakables and collision
// sounds, sound areas and music, helpers, geometry.
public class WorldTests : GameTest
{
    static GameObject P => Host.Find("Player");
    /// <summary>
    /// Sets the position with no wait, unlike the player tests' At; tests add their own waits when
    /// the scene must react first.
    /// </summary>
    static void At(float x, float y = 0) => P.transform.position = new Vector3(x, y);
    /// <summary>
    /// Counts every object whose SpeechBubble shows exactly s. Objects without a bubble give null
    /// and never match, and the comparison is case-sensitive, which keeps "It's locked." and "It's
    /// Locked." apart.
    /// </summary>
    static int Says(string s) => Host.Objects.Count(o => o.GetComponent<SpeechBubble>()?.text.text == s);
    static bool Said(string s) => Says(s) > 0;
    static string Text(string name) => Get<TextMeshProUGUI>(name).text;
    static AudioSource Src(string name, int i = 0) => Host.Find(name).GetComponents<AudioSource>()[i];
    /// <summary>
    /// Counts objects with this name whose Enemy is not dead, so dead ones still in the scene are
    /// left out.
    /// </summary>
    static int Alive(string name) => Host.Objects.Count(o => o.name == name && !o.GetComponent<Enemy>().dead);
    // Equips gun g (with a loaded clip); the player aims at the mouse.
    static void Arm(int g) { Data.gun = g; Data.ammoInClip[g] = 10; Run("press 2", "wait 0.5"); }
    // The zombie, left with only the given attacks, facing the player put d to its left.
    static Enemy Zombie(float d, params int[] keep)
    {
        // The indexes refer to the attacks array of enemy prefab 0, not to the zombie's current
        // list, so each call can swap in a new set. A positive d puts the player to the zombie's
        // left, and a negative d to its right.
        var z = Get<Enemy>("Zombie");
        z.attacks = keep.Select(i => GameManager.control.enemyPrefabs[0].GetComponent<Enemy>().attacks[i]).ToArray();
        z.direction = Vector3.left;
        z.transform.localScale = new Vector3(-1, 1, 1);
        At(z.transform.position.x - d);
        return z;
    }
    /// <summary>
    /// Loads the endless level through GameManager and waits 1.5 s.
    /// </summary>
    static void Endless() => Run("call GameManager GoToScene LEVEL ENDLESS", "wait 1.5");

    // ---- Doors ----
    [Fact]
    public void KeyOpensTheLockedDoorAndIsUsedUp()
    {
        NewGame();
        // Walk to the key, take it, then walk into the locked door: the door must open and the key
        // count drops back to 0.
        Run("axis Horizontal 1", "wait 0.5", "axis Horizontal 0", "press Use", "wait 0.6", "axis Horizontal 1", "wait 1", "axis Horizontal 0");
        Assert.True(Get<Door>("Door Locked").open);
        Assert.Equal(0, Data.keys);
    }

    [Fact]
    public void LockedDoorSaysLockedWithoutKeyAndOpensWithOne()
    {
        NewGame();
        var door = Get<Door>("Door Locked");
        // Walking into the door, backing off briefly and walking in again produces two "It's
        // locked." bubbles without leaving its trigger. Use at 8.5 then shows the capitalised line
        // and the locked clip; once a key is given, the door opens and uses the key up.
        Run("axis Horizontal 1", "wait 1.5", "axis Horizontal -1", "wait 0.1", "axis Horizontal 1", "wait 0.8", "axis Horizontal 0");
        Assert.Equal(2, Says("It's locked."));  // two bumps, still in its trigger
        At(0);
        Run("wait 0.1");
        At(8.5f);
        Run("wait 0.1", "press Use");
        Assert.True(Said("It's Locked."));
        Assert.False(door.open);
        Assert.Equal("Door Locked", Src("Door Locked").clip.name);
        Data.keys = 1;
        Run("wait 0.6", "press Use");
        Assert.True(door.open);
        Assert.Equal(0, Data.keys);
    }

    [Fact]
    public void SpecialDoorTakesOnlyASpecialKey()
    {
        NewGame();
        // A plain key is refused; the special key opens the door and is the one used up, so the
        // plain key remains.
        Data.keys = 1;
        At(18.5f);
        Run("wait 0.1", "press Use");
        Assert.False(Get<Door>("Door Special").open);
        Assert.True(Said("It's Locked."));
        Data.specialKeys = 1;
        Run("wait 0.6", "press Use");
        Assert.True(Get<Door>("Door Special").open);
        Assert.Equal((0, 1), (Data.specialKeys, Data.keys));
    }

    [Fact]
    public void BlastDoorIsBlocked()
    {
        NewGame();
        // Use at -58.5 only gives the blocked line and the blocked clip, and the door stays shut.
        At(-58.5f);
        Run("wait 0.1", "press Use");
        Assert.True(Said("It's blocked from the other side."));
        Assert.False(Get<Door>("Door Blast").open);
        Assert.Equal("Door Blocked", Src("Door Blast").clip.name);
    }

    [Fact]
    public void BossDoorOpensOnlyOnceTheBossIsDead()
    {
        NewGame();
        At(98.5f);
        Run("wait 0.1", "press Use");
        Assert.True(Said("Kill the boss first."));
        Assert.False(Get<Door>("Door Boss").open);
        // Damage(200) kills the boss and the control's boss count falls to 0, after which the same
        // door opens.
        Get<Boss>("Boss").Damage(200);
        Assert.Equal(0, GameManager.control.bosses);
        Run("wait 0.6", "press Use");
        Assert.True(Get<Door>("Door Boss").open);
    }

    [Fact]
    public void ChasingEnemyBumpsADoorOpen()
    {
        NewGame();
        // With the zombie set chasing (cooldown 600) and the door locked, the zombie cannot open
        // it even though Data holds a key. Once the door is unlocked and the zombie is moved 2
        // units left, the chase opens it.
        At(-33);
        var cell = Get<Door>("Door Cell");
        cell.locked = true;
        Data.keys = 1;
        var z = Get<Enemy>("Zombie");
        z.cooldown = 600;
        Run("wait 3");
        Assert.False(cell.open);  // an enemy spends no key
        Assert.Equal(1, Data.keys);
        cell.locked = false;
        z.transform.position += Vector3.left * 2;
        Run("wait 3");
        Assert.True(cell.open);
    }

    // ---- Interact and dialog ----
    [Fact]
    public void TalkingShowsLinesAndAnswersAndTheChosenBranch()
    {
        NewGame();
        // Use at x 44 starts the talk; after 4 s the voice clip, the wave animation, the question
        // and the answers are shown, and the dialog camera has priority 10. Answer 1 gives +5
        // reputation, opens the plain door, shows the reply and clears the answers, and a save
        // follows at the end.
        At(44);
        Run("wait 0.1", "press Use", "wait 4");
        Assert.Equal("Voice Low", Src("Player").clip.name);
        Assert.True(Get<Animator>("Old Man").parameters.ContainsKey("Wave"));
        Assert.True(Said("Help me?"));
        Assert.Equal(("1. Yes", "4. Bye"), (Text("Answer 1"), Text("Answer 4")));
        Assert.Equal(10, Get<Cinemachine.CinemachineVirtualCamera>("CM Dialog").Priority);
        Run("press 1", "wait 0.1");
        Assert.Equal(5, Data.reputation);
        Assert.True(Get<Door>("Door Plain").open);
        Assert.True(Said("Bless you!"));
        Assert.Equal("", Text("Answer 1"));
        Run("wait 3");
        Assert.Contains("Started save from end of dialog", Log);
    }

    [Fact]
    public void ChosenAnswerIsNotOfferedAgainAndMissingAnswersDoNothing()
    {
        NewGame();
        At(44);
        // Answer 2 costs 5 reputation; stepping out to 40 and back lets the talk start again.
        Run("wait 0.1", "press Use", "wait 4", "press 2", "wait 0.1");
        Assert.Equal(-5, Data.reputation);
        At(40); Run("wait 0.1"); At(44);
        Run("wait 0.1", "press Use", "wait 4");
        // The chosen answer is gone and the later ones move up, so slot 3 holds Bye and slot 4 is
        // empty; pressing 4 then changes nothing.
        Assert.Equal(("1. Yes", "3. Bye", ""), (Text("Answer 1"), Text("Answer 3"), Text("Answer 4")));
        Run("press 4", "wait 0.1");
        Assert.Equal("1. Yes", Text("Answer 1"));
    }

    [Fact]
    public void TriggeredDialogHandsOverToTheNextSpeaker()
    {
        NewGame();
        // Entering the trigger at -19 starts the first speaker, and the second line appears only
        // after that speaker's turn, within 3.7 s.
        At(-19);
        Run("wait 0.2");
        Assert.True(Said("Halt! Who goes there?"));
        Assert.False(Said("Squawk!"));
        Run("wait 3.5");
        Assert.True(Said("Squawk!"));
    }

    // ---- Enemy AI ----
    [Fact]
    public void ZombieIdlesThenSeesAndChasesThePlayer()
    {
        NewGame();
        Run("wait 1");
        var z = Get<Enemy>("Zombie");
        // After 1 s of idling the zombie is still between -50.5 and -39.5, and idling does not
        // stop it from falling when lifted to y 5.
        Assert.InRange(z.transform.position.x, -50.5f, -39.5f);
        z.transform.position = new Vector3(-45, 5);
        Run("wait 1.5");
        Assert.True(z.transform.position.y < 0.5f);  // idling, it falls
        z.transform.position = new Vector3(-45, 0);
        // With the player 6 units to its left, it notices them within 0.1 s, shown by a cooldown
        // between 400 and 500.
        Zombie(6, 0);
        Run("wait 0.1");
        Assert.InRange(z.cooldown, 400, 500);
        // For each side the player stands 4 units away; within 1.2 s the zombie faces that side
        // (localScale.x equals side) and moves that way faster than 1 unit/s.
        foreach (int side in new[] { 1, -1 })
        {
            At(z.transform.position.x + 4 * side);
            Run("wait 1.2");
            Assert.Equal(side, z.transform.localScale.x);
            Assert.True(z.rb.velocity.x * side > 1);
        }
    }

    [Fact]
    public void SightingAlertsEnemiesNearby()
    {
        NewGame();
        var z = Zombie(6, 0);
        // A rat placed 2 units from a zombie that sees the player gets a cooldown between 501 and
        // 600 after one short wait.
        var rat = Object.Instantiate(GameManager.control.enemyPrefabs[1], z.transform.position + new Vector3(2, 0), Quaternion.identity);
        Run("wait 0.02");
        Assert.InRange(rat.GetComponent<Enemy>().cooldown, 501, 600);
    }

    [Fact]
    public void CloseAttacksHitOrSpawnButNeverShoot()
    {
        NewGame();
        Zombie(0.9f, 0);  // Spit, only at range
        Run("wait 0.5");
        Assert.Null(Host.Find("Enemy Bullet(Clone)"));
        Assert.Equal(100, Data.health);
        // Worked case: the claw takes health from 100 to 90 and the stomp from 90 to 75. The
        // summon then adds one to the enemy count and leaves a rat.
        Zombie(0.9f, 1);  // Claw
        Run("wait 2");
        Assert.Equal(90, Data.health);
        Zombie(0.9f, 2);  // Stomp
        Run("wait 1");
        Assert.Equal(75, Data.health);
        int n = GameManager.control.enemies;
        Zombie(0.9f, 3);  // Summon
        Run("wait 3.5");
        Assert.Equal(n + 1, GameManager.control.enemies);
        Assert.NotNull(Host.Find("Rat(Clone)"));
        int health = Data.health;
        Zombie(0.9f, 0, 1, 2, 3, 4).Damage(1000);  // dying, it fires the Beam
        Run("wait 0.1");
        Assert.True(Data.health < health);
    }

    [Fact]
    public void EnemyOnALadderClimbs()
    {
        NewGame();
        var z = Zombie(2, 0);
        z.cooldown = 600;
        // A 10-unit-tall trigger tagged Climbable, placed on the zombie, sets its gravityScale to
        // 0; moving the trigger far away brings gravityScale back to 1.
        var ladder = new GameObject("Ladder") { tag = "Climbable" };
        ladder.transform.position = z.transform.position;
        var box = ladder.AddComponent<BoxCollider2D>();
        box.isTrigger = true; box.size = new Vector2(1, 10);
        Run("wait 0.1");
        Assert.Equal(0, z.rb.gravityScale);
        ladder.transform.position = new Vector3(0, 50);
        Run("wait 0.1");
        Assert.Equal(1, z.rb.gravityScale);
    }

    [Fact]
    public void BeamFiresAtRange()
    {
        NewGame();
        // A negative attackDelay lets the Beam fire at once from range 3: a laser appears and
        // health drops from 100 to 80.
        Zombie(3, 4).attackDelay = -10;
        Run("wait 0.5");
        Assert.NotNull(Host.Find("Enemy Laser(Clone)"));
        Assert.Equal(80, Data.health);
    }

    // ---- Enemy hurt and death ----
    [Fact]
    public void EnemyHurtsShowsHealthAndDiesAttacking()
    {
        NewGame();
        var z = Get<Enemy>("Zombie");
        int n = GameManager.control.enemies;
        // Worked case: 40 damage on 100 health leaves 60, drawn as a health bar 0.6 wide. Another
        // 60 kills the zombie, lowers the enemy count by one, plays the death clip and disables
        // the collider, and a laser appears shortly after.
        z.Damage(40);
        Run("wait 0.05");
        Assert.StartsWith("Zombie Hurt", z.audioSources[2].clip.name);
        Assert.Equal(0.6f, z.GetComponentsInChildren<SpriteRenderer>().First(r => r.name == "Health Bar(Clone)").size.x, 3);
        z.Damage(60);
        Assert.True(z.dead);
        Assert.Equal(n - 1, GameManager.control.enemies);
        Assert.Equal("Zombie Death", z.audioSources[2].clip.name);
        Assert.False(z.GetComponent<Collider2D>().enabled);
        Run("wait 0.1");
        Assert.NotNull(Host.Find("Enemy Laser(Clone)"));
    }

    [Fact]
    public void OnlyEndlessEnemiesDropItems()
    {
        NewGame();
        var z = Get<Enemy>("Zombie");
        z.id = 2;  // drop chance 1
        z.Damage(500);
        // Outside the endless level the kill logs no drop; in the endless level the same kill logs
        // one and leaves one of three pickups.
        Assert.DoesNotContain("Enemy dropped something", Log);
        Endless();
        Run("wait 1.5");
        z = Get<Enemy>("Zombie(Clone)");
        z.id = 2;
        z.Damage(500);
        Assert.Contains("Enemy dropped something", Log);
        Assert.True(Host.Find("Ammo Crate(Clone)") || Host.Find("Bandage(Clone)") || Host.Find("First Aid Kit(Clone)"));
    }

    // ---- Enemy bullets ----
    [Fact]
    public void SpitTurnsTowardThePlayerAndHurts()
    {
        NewGame();
        Run("wait 3");
        var z = Zombie(-6, 0);  // the player on its right
        z.cooldown = 600;
        GameObject b = null;
        // Polls every 0.02 s, at most 50 times, until the spit exists.
        for (int i = 0; i < 50 && !b; i++) { Run("wait 0.02"); b = Host.Find("Enemy Bullet(Clone)"); }
        Assert.True(Vector3.Angle(b.GetComponent<Rigidbody2D>().velocity, z.shotDirection - z.shot.position) < 10);  // launched at shotDirection
        Vector3 start = b.transform.position;
        Run("wait 0.2");
        Vector2 to = P.transform.position - b.transform.position;
        // 0.2 s later the bullet's right axis points within 30 degrees of the player, so its
        // heading has followed them.
        Assert.True(Vector3.Angle(b.transform.right, to) < 30);
        var post = new GameObject("Post") { layer = 8 };  // across the way already flown
        post.transform.position = start;
        post.AddComponent<BoxCollider2D>().size = new Vector2(0.1f, 0.1f);
        Run("wait 1");
        // One hit costs 5 health and removes the bullet; b == null uses Unity's equality, which is
        // true for a destroyed object.
        Assert.Equal(95, Data.health);
        Assert.True(b == null);
    }

    // ---- Enemy arrow ----
    [Fact]
    public void ArrowPointsAtANearbyEnemyAndHidesWithoutOne()
    {
        NewGame();
        var arrow = Host.Find("Enemy Arrow");
        // The arrow starts hidden; with the zombie held at x -10, it shows after 2 s and points
        // within 30 degrees of the zombie.
        Assert.False(arrow.GetComponent<SpriteRenderer>().enabled);
        var z = Get<Enemy>("Zombie");
        z.transform.position = new Vector3(-10, 0);
        z.cooldown = -100000;  // keeps it standing
        Run("wait 2");
        Assert.True(arrow.GetComponent<SpriteRenderer>().enabled);
        Assert.True(Vector3.Angle(arrow.transform.right, z.transform.position - arrow.transform.position) < 30);
    }

    // ---- Boss ----
    [Fact]
    public void BossTakesShotsAndHeadshots()
    {
        NewGame();
        // With a loaded pistol aimed right from x 87, a body shot costs 18, and a shot at the head
        // spot costs 45 and plays the headshot clip.
        At(87);
        Run("mouse 1919 540");
        Arm(0);
        var b = Get<Boss>("Boss");
        Run("press Fire1", "wait 0.3");
        Assert.Equal(200 - 18, b.health);
        Run("mouse 1824 778", "wait 0.5", "press Fire1", "wait 0.3");
        Assert.Equal(200 - 18 - 45, b.health);
        Assert.Equal("Boss Headshot", Src("Boss").clip.name);
    }

    // ---- Dead boss ----
    [Fact]
    public void ShootingTheDeadBossIsMurder()
    {
        NewGame();
        // One shot to the left from x -25 hits the dead boss and brings the murder line, a boss
        // kill, the "Why...?" bubble, the death clip and a chromatic aberration setting. 6 s later
        // the setting is gone, the sprite's alpha is under 0.05 and a save has started.
        At(-25);
        Run("mouse 0 540");
        Arm(0);
        Run("press Fire1", "wait 0.2");
        Assert.Contains("The player is a murderer.", Log);
        Assert.Equal(1, Data.bossesKilled);
        Assert.True(Said("Why...?"));
        Assert.Equal("Boss Death", Src("Dead Boss").clip.name);
        var profile = GameManager.control.postProcessing.profile;
        Assert.True(profile.TryGetSettings<UnityEngine.Rendering.PostProcessing.ChromaticAberration>(out _));
        Run("wait 6");
        Assert.Contains("The boss has died.", Log);
        Assert.False(profile.TryGetSettings<UnityEngine.Rendering.PostProcessing.ChromaticAberration>(out _));
        Assert.True(Get<SpriteRenderer>("Dead Boss").color.a < 0.05f);
        Assert.Contains("Started save from dying boss", Log);
    }

    // ---- Endless waves ----
    [Fact]
    public void WaveCountsDownThenSpawnsNearThePlayer()
    {
        // There is no NewGame here, since Endless loads the level directly; timer [1] and level 1
        // show before the first wave.
        Endless();
        Assert.Equal(("[1]", "1"), (Text("Timer Text"), Text("Level Text")));
        foreach (var x in new[] { "-20", "-10", "10" }) Host.Find("Enemy Spawner " + x).transform.position *= 10;  // out of reach
        Run("wait 1");
        var z = Get<Enemy>("Zombie(Clone)");
        // The spawn lands between x 19 and 21 with 200 health, the timer clears, and currentWave
        // has moved on to 2.
        Assert.InRange(z.transform.position.x, 19, 21);
        Assert.Equal(200, z.health);  // the spawner's multiplier
        Assert.Equal(("", "1"), (Text("Timer Text"), Text("Level Text")));
        Assert.Equal(2, GameManager.endlessSpawner.currentWave);
        Run("call Player Damage 100", "wait 1.5");  // the restart destroys the wave's zombie alive
        Run("wait 3");
        // After the restart the wave number is still 2 and a zombie is present again.
        Assert.Equal(2, GameManager.endlessSpawner.currentWave);
        Assert.NotNull(Host.Find("Zombie(Clone)"));
    }

    [Fact]
    public void NextWaveComesWhenAllAreDeadWithMoreEnemies()
    {
        Endless();
        Run("wait 1");
        // Killing the only zombie starts a countdown of 4 for level 2; 4 s later two zombies are
        // alive.
        Get<Enemy>("Zombie(Clone)").Damage(1000);
        Run("wait 0.1");
        Assert.Equal(("[4]", "2"), (Text("Timer Text"), Text("Level Text")));
        Run("wait 4");
        Assert.Equal(2, Alive("Zombie(Clone)"));
    }

    [Fact]
    public void WaveSpawnsAtAFarSpawnerWhenNoneIsNear()
    {
        Endless();
        // Tripling every spawner's position leaves none near the player, yet a zombie still
        // appears.
        foreach (var s in Host.Objects.Where(o => o.GetComponent<EnemySpawner>())) s.transform.position *= 3;
        Run("wait 1");
        Assert.NotNull(Host.Find("Zombie(Clone)"));
    }

    // ---- Destroyables and explosions ----
    [Fact]
    public void BarrelBreaksAndExplodes()
    {
        NewGame();
        At(72.5f);
        var d = Get<Destroyable>("Barrel");
        // Worked case: 10 damage gives a displayed value of 0.2, and 20 more breaks the barrel.
        // The explosion pushes the player and, with the player at 72.5, costs 25 health.
        d.Damage(10);
        Assert.Equal(0.2f, d.GetComponent<HealthBar>().healthDisplay, 3);
        d.Damage(20);
        Run("wait 0.1");
        Assert.True(d == null);
        Assert.Contains("Added explosion force to Player", Log);
        Assert.NotNull(Host.Find("Explosion(Clone)"));
        Assert.Equal(75, Data.health);
    }

    [Fact]
    public void ExplosionFallsOffWithDistanceAndPushesBodies()
    {
        NewGame();
        var boom = Get<Destroyable>("Barrel").instantiatePrefab;
        // The same explosion 3.75 units away costs 12, less than the barrel test's 25. Placed 2
        // units to the right of the crate, it sends the crate left faster than 1 unit/s.
        Object.Instantiate(boom, new Vector3(3.75f, 0), Quaternion.identity);
        Run("wait 0.05");
        Assert.Equal(88, Data.health);
        var crate = Host.Find("Crate");
        Object.Instantiate(boom, crate.transform.position + new Vector3(2, 0), Quaternion.identity);
        Run("wait 0.05");
        Assert.True(crate.GetComponent<Rigidbody2D>().velocity.x < -1);
    }

    // ---- Trigger events ----
    [Fact]
    public void TriggerEventClosesTheDoorLateAndReopensItOnce()
    {
        NewGame();
        var door = Get<Door>("Door Plain");
        var a = Src("Trigger Event");
        // The door is opened by hand; stepping to 55 shuts it between 0.3 and 0.7 s later, at
        // volume and pitch 1. Stepping to 60 reopens it with volume 0.5 and pitch 0.8, and going
        // back to 55 does not shut it again.
        Run("call Door Plain Open");
        At(55);
        Run("wait 0.3");
        Assert.True(door.open);
        Run("wait 0.4");
        Assert.False(door.open);
        Assert.Equal((1f, 1f), (a.volume, a.pitch));
        At(60);
        Run("wait 0.1");
        Assert.True(door.open);
        Assert.Equal((0.5f, 0.8f), (a.volume, a.pitch));
        At(55);
        Run("wait 0.7");
        Assert.True(door.open);
    }

    // ---- CollisionBreak and CollisionSound ----
    [Fact]
    public void BottleBreaksAfterAHardFall()
    {
        NewGame();
        // The bottle is still there at 1.2 s and has broken into shards by 2.2 s.
        Run("wait 1.2");
        Assert.NotNull(Host.Find("Bottle"));
        Run("wait 1");
        Assert.Null(Host.Find("Bottle"));
        Assert.NotNull(Host.Find("Glass Shards(Clone)"));
    }

    [Fact]
    public void BottleSurvivesAShortDrop()
    {
        NewGame();
        // Dropped from y 1 instead, it stays whole.
        Host.Find("Bottle").transform.position = new Vector3(-70, 1);
        Run("wait 2");
        Assert.NotNull(Host.Find("Bottle"));
    }

    [Fact]
    public void CrateSoundsWhenItLandsAndSlides()
    {
        NewGame();
        var c = Host.Find("Crate");
        var a = c.GetComponent<AudioSource>();
        // Dropped from y 8, the crate plays the hit clip and leaves dust; set sliding at 5 units/s
        // along x, it switches to the slide clip.
        c.transform.position = new Vector3(70, 8);
        Run("wait 1.2");
        Assert.Equal("Crate Hit", a.clip.name);
        Assert.NotNull(Host.Find("Dust(Clone)"));
        Run("wait 0.6");
        c.GetComponent<Rigidbody2D>().velocity = new Vector2(5, 0);
        Run("wait 0.1");
        Assert.Equal("Crate Slide", a.clip.name);
    }

    // ---- Sound areas and music ----
    [Fact]
    public void SoundAreaFadesToItsClipAndBackOutside()
    {
        NewGame();
        var sm = SoundManager.sound;
        var a = sm.GetComponent<AudioSource>();
        // Inside at -10: sound index 0, the inside ambience and the Inside snapshot. Outside at
        // -14: index 1, the outside ambience and a master cutoff of 22000.
        At(-10);
        Run("wait 1.5");
        Assert.Equal((0, "Inside Ambience", "Inside"), (sm.soundIndex, a.clip.name, sm.mixer.activeSnapshot.name));
        At(-14);
        Run("wait 1.5");
        Assert.Equal((1, "Outside Ambience", "Outside"), (sm.soundIndex, a.clip.name, sm.mixer.activeSnapshot.name));
        Assert.Equal(22000, sm.mixer.parameters["Master Cutoff Freq"]);
        At(-10);
        Run("wait 1");  // leaving while it fades back in
        At(-14);
        Run("wait 1.5");
        // Leaving partway through the fade must still end on the outside clip at full volume.
        Assert.Equal("Outside Ambience", a.clip.name);
        Assert.Equal(1, a.volume, 2);
    }

    [Fact]
    public void MusicPlaysTracksOneAfterAnother()
    {
        // There is no NewGame here, because source 1 on MusicManager is already playing; after the
        // track's length plus 0.1 s it is playing again, on the next track.
        var m = Src("MusicManager", 1);
        Assert.True(m.isPlaying);
        Assert.StartsWith("Track", m.clip.name);
        Run("wait " + (m.clip.length + 0.1f));
        Assert.True(m.isPlaying);
    }

    [Fact]
    public void ChimePlaysARandomClipAndTheFanVariesItsSpeed()
    {
        NewGame();
        var w = Src("Wind Chime");
        Assert.StartsWith("Chime", w.clip.name);
        Assert.True(w.isPlaying);
        // The fan's pitch lies between 0.8 and 1.2, and its animator's Speed parameter holds the
        // same value.
        float pitch = Src("Fan").pitch;
        Assert.InRange(pitch, 0.8f, 1.2f);
        Assert.Equal(pitch, (float)Get<Animator>("Fan").parameters["Speed"]);
    }

    // ---- Helpers ----
    [Fact]
    public void PlacedHelpersSetTheirObjects()
    {
        NewGame();
        Run("wait 0.5");
        Assert.Equal(new Vector3(2.5f, 4, 0), Host.Find("Pixel Sign").transform.position);  // RoundPos
        Get<RoundPos>("Pixel Sign").offset = new Vector3(0.3f, 0, 0);
        Run("wait 0.5");
        Assert.Equal(2.3f, Host.Find("Pixel Sign").transform.position.x, 3);  // on the grid plus the offset, and it stays
        Assert.Equal(new Vector2(4, 1), Get<SpriteRenderer>("Banner Trim").size);  // TiledChild
        Assert.Equal(new Vector2(6, 4), Get<MeshRenderer>("Waterfall").material.textureScales["_MainTex"]);  // TextureScaleChange
        // Worked case: at a Time.time of 10.4 s the clock shows round(10.4) = 10 times 6, which is
        // 60 degrees, so it moves in whole-second steps.
        Assert.Equal(Mathf.Round(Time.time) * 6 % 360, Host.Find("Clock").transform.rotation.eulerAngles.z, 2);  // Turn
    }

    [Fact]
    public void HelpersFollowTheMouseAndTheCamera()
    {
        NewGame();
        Run("mouse 1000 600", "wait 0.1");
        var cam = Camera.main;
        // The expected screen point is the mouse position divided by 4 on each axis (1000, 600
        // becomes 250, 150), at depth 1.
        Assert.Equal(cam.ScreenToWorldPoint(new Vector3(250, 150, 1)), Host.Find("Crosshair").transform.position);  // MousePos
        Assert.Equal(cam.WorldToScreenPoint(P.transform.position), Host.Find("Player Marker").transform.localPosition);  // UIFollowObject
        float far = Host.Find("Far Hills").transform.position.x, near = Host.Find("Near Trees").transform.position.x;
        Run("axis Horizontal 1", "wait 0.5");
        float dFar = Host.Find("Far Hills").transform.position.x - far, dNear = Host.Find("Near Trees").transform.position.x - near;
        // Walking right moves both layers left, with the far hills moving further than the near
        // trees.
        Assert.True(dFar < dNear && dNear < 0);  // Parallaxing
    }

    [Fact]
    public void TrailFaderFadesInThenOutAndStays()
    {
        NewGame();
        var line = Get<LineRenderer>("Light Beam");
        Run("wait 0.5");
        // Half a second in, the alpha is between 0.2 and 0.8 and the width matches it; 2 s later
        // the alpha is under 0.1, but the object remains.
        Assert.InRange(line.startColor.a, 0.2f, 0.8f);
        Assert.Equal(line.startColor.a, line.startWidth, 2);
        Run("wait 2");
        Assert.True(line.startColor.a < 0.1f);
        Assert.NotNull(Host.Find("Light Beam"));
    }

    [Fact]
    public void NoiseShakesOnlyWithScreenShake()
    {
        NewGame();
        var shake = Host.Find("Camera Shake").transform;
        Run("wait 0.1");
        // At rest the shake transform sits at zero; damage moves it, and 1.5 s later both its
        // position and its rotation are back.
        Assert.Equal(Vector3.zero, shake.position);
        P.GetComponent<Player2D>().Damage(10);
        Run("wait 0.1");
        Assert.NotEqual(Vector3.zero, shake.position);
        Run("wait 1.5");  // the shake has died down
        Assert.Equal(Vector3.zero, shake.position);
        Assert.True(Vector3.Angle(shake.right, Vector3.right) < 0.1f);
    }

    [Fact]
    public void OptimiserHidesFarObjects()
    {
        NewGame();
        var lamp = Host.Find("Lamp");
        // At the start the lamp's renderer is off and its body is kinematic; with the player at
        // -10, both are restored within 0.1 s.
        Assert.False(lamp.GetComponent<SpriteRenderer>().enabled);
        Assert.True(lamp.GetComponent<Rigidbody2D>().isKinematic);
        At(-10);
        Run("wait 0.1");
        Assert.True(lamp.GetComponent<SpriteRenderer>().enabled);
        Assert.False(lamp.GetComponent<Rigidbody2D>().isKinematic);
    }

    [Fact]
    public void AimingSwitchesToTheAimCamera()
    {
        NewGame();
        Arm(0);
        // After arming, the aim camera's priority of 10 beats the normal camera's 9, so
        // Cinemachine switches to the aim camera.
        Assert.Equal((9, 10), (Get<Cinemachine.CinemachineVirtualCamera>("CM Normal").Priority, Get<Cinemachine.CinemachineVirtualCamera>("CM Aim").Priority));
    }

    // ---- Geometry ----
    static float Area(Vector2[] p, int[] t = null)
    {
        // Without triangles this is the shoelace formula over the closed path. With triangles it
        // sums each triangle's absolute area, so overlapping triangles would total more than the
        // polygon. Worked case: (0,0), (1,0), (0,1) give the terms 0, 1 and 0, so the area is 1/2
        // = 0.5.
        float a = 0;
        if (t == null) { for (int i = 0; i < p.Length; i++) a += p[i].x * p[(i + 1) % p.Length].y - p[(i + 1) % p.Length].x * p[i].y; return Math.Abs(a) / 2; }
        for (int i = 0; i < t.Length; i += 3)
            a += Math.Abs(Area(new[] { p[t[i]], p[t[i + 1]], p[t[i + 2]] }));
        return a;
    }

    [Fact]
    public void RockMeshIsTriangulatedFromItsCollider()
    {
        NewGame();
        var mesh = Get<MeshFilter>("Rock").mesh;
        var path = Get<PolygonCollider2D>("Rock").points;
        // The vertices must equal the collider points with z 0, the 9 indices make three
        // triangles, and their areas must add up to the path's area.
        Assert.Equal(path.Select(p => new Vector3(p.x, p.y, 0)), mesh.vertices);
        Assert.Equal(9, mesh.triangles.Length);
        Assert.Equal(Area(path), Area(path, mesh.triangles), 3);
    }

    [Fact]
    public void ConcaveClockwisePolygonIsTriangulatedWithoutOverlap()
    {
        NewGame();
        var g = new GameObject("L");
        g.AddComponent<PolygonMesh2D>().zPosition = 2;
        // A clockwise L made of a 1x4 upright and a 2x1 foot, with area 6. Six vertices need four
        // triangles, or 12 indices, and equal areas mean no triangle overlaps another or leaves a
        // gap.
        var path = new[] { new Vector2(0, 0), new Vector2(0, 4), new Vector2(1, 4), new Vector2(1, 1), new Vector2(3, 1), new Vector2(3, 0) };
        g.GetComponent<PolygonCollider2D>().points = path;
        Run("wait 0.05");
        var mesh = g.GetComponent<MeshFilter>().mesh;
        // The zPosition of 2 is applied to every vertex.
        Assert.All(mesh.vertices, v => Assert.Equal(2, v.z));
        Assert.Equal(12, mesh.triangles.Length);
        Assert.Equal(Area(path), Area(path, mesh.triangles), 3);
    }

    [Fact]
    public void PhysicsCastFollowsGravityAndEndsAtAHit()
    {
        NewGame();
        var line = new GameObject("Sight").AddComponent<LineRenderer>();
        // Cast from (0, 5) with the arguments right, 10 and 2 and an empty mask, the second point
        // lies at x 1 and y about -240.25.
        TrajectorySimulation.PhysicsCast(new Vector2(0, 5), Vector2.right, 10, line, 2, 0);
        Assert.Equal(new Vector3(0, 5), line.GetPosition(0));
        Assert.Equal(1, line.GetPosition(1).x, 3);
        Assert.InRange(line.GetPosition(1).y, -240.3f, -240.2f);
        // The mask 1 << 8 selects layer 8; the cast from (5, 0.5) stops after two points, the
        // second at (5, 0).
        TrajectorySimulation.PhysicsCast(new Vector2(5, 0.5f), Vector2.right, 10, line, 3, 1 << 8);
        Assert.Equal(2, line.positionCount);  // the line ends where it meets the ground
        Assert.Equal(5, line.GetPosition(1).x, 2);
        Assert.Equal(0, line.GetPosition(1).y, 2);
    }
}
