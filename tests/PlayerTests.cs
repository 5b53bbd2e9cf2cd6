/*
 * Drives the Player object through scripted input and checks the results on the shared Data
 * record, the Player2D component, scene objects, audio sources and the log. Every test starts with
 * NewGame and then sends commands through Run, whose strings press, hold or release buttons, set
 * axes and the mouse, wait, or call methods on scene objects. The static helpers wrap the common
 * sequences: placing the player, taking a pickup, loading a gun straight into Data, aiming and
 * measuring a walk. The first group checks one control each, and the second checks rules that
 * depend on difficulty, gun type or what the player owns.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Walk and crawl, pick up, equip, aim and fire, bullet hits, reload, melee, heal,
// throw, notes, player and fall damage, footsteps.
public class PlayerTests : GameTest
{
    /// <summary>
    /// Looked up again on each access, so it always refers to whatever object is named Player in
    /// the current scene.
    /// </summary>
    static GameObject Pl => Host.Find("Player");
    static Player2D Player => Pl.GetComponent<Player2D>();
    static float X => Pl.transform.position.x;
    /// <summary>
    /// Matches the exact name, so spawned copies must be asked for with their "(Clone)" suffix, as
    /// the tests do.
    /// </summary>
    static int Count(string name) => Host.Objects.Count(o => o.name == name);
    /// <summary>
    /// Indexes the player's AudioSource components in their order on the object; the
    /// null-conditional gives null instead of throwing when that source has no clip.
    /// </summary>
    static string Sound(int source) => Pl.GetComponents<AudioSource>()[source].clip?.name;
    /// <summary>
    /// Unlike the world tests' At, this one waits a tenth of a second after moving, so the next
    /// command runs with the player already at the new spot.
    /// </summary>
    static void At(float x, float y = 0) { Pl.transform.position = new Vector3(x, y); Run("wait 0.1"); }
    /// <summary>
    /// Moves to x, presses Use and waits 0.6 s; tests pass the x of whatever they then expect the
    /// player to hold or own.
    /// </summary>
    static void Take(float x) { At(x); Run("press Use", "wait 0.6"); }
    /// <summary>
    /// Writes the gun index, the clip and the reserve straight into Data without any pickup, then
    /// presses 2, which selects slot 1 (see NumberKeysAndWheelEquipOwnedItems).
    /// </summary>
    static void Arm(int gun, int clip, int ammo = 0)
    {
        Data.gun = gun; Data.ammoInClip[gun] = clip; Data.ammo[gun] = ammo;
        Run("press 2", "wait 0.1");
    }
    static void Aim(string mouse) => Run("mouse " + mouse, "wait 0.6");  // the arms turn by slerp
    /// <summary>
    /// Holds the axis for half a second and returns the absolute distance covered, so left and
    /// right walks compare equally and tests can alternate directions to stay near one spot. The
    /// 0.02 s wait after release lets the last movement finish before X is read.
    /// </summary>
    static float Walk(int dir)
    {
        float x = X;
        Run($"axis Horizontal {dir}", "wait 0.5", "axis Horizontal 0", "wait 0.02");
        return System.Math.Abs(X - x);
    }
    /// <summary>
    /// Replaces the active difficulty with one entry of the control's list, so tests can change it
    /// partway through a run.
    /// </summary>
    static void Difficulty(int i) => GameManager.control.difficulty = GameManager.control.difficulties[i];

    // ---- one test per job ----

    [Fact]
    public void HorizontalAxisWalks()
    {
        // Half a second of full right input ends between x 4.5 and 5.1; a short left input then
        // moves back and turns localScale.x to -1, the facing for left.
        NewGame();
        Run("axis Horizontal 1", "wait 0.5", "axis Horizontal 0");
        Assert.InRange(X, 4.5f, 5.1f);
        Run("axis Horizontal -1", "wait 0.2");
        Assert.True(X < 4.5f);
        Assert.Equal(-1, Pl.transform.localScale.x);
    }

    [Fact]
    public void CrawlingUnequipsAndDropsTheHeldCrate()
    {
        // Crawling with a gun equipped must leave nothing equipped and hide item 1. Crawling with
        // a lifted crate must let it go, with gravityScale back at 1 (it is 0 while held, as
        // UseLiftsAndFire1ThrowsTheCrate checks) and every collider enabled again.
        NewGame();
        Arm(0, 8);
        Run("hold Crawl", "wait 0.1");
        Assert.Equal(-1, Player.equipped);
        Assert.False(Player.items[1].gameObject.activeSelf);
        Run("release Crawl");
        Take(70);
        var crate = Host.Find("Crate");
        Assert.Equal(crate, Player.heldThrowable?.gameObject);
        Run("hold Crawl", "wait 0.1");
        Assert.Null(Player.heldThrowable);
        Assert.Equal(1, crate.GetComponent<Rigidbody2D>().gravityScale);
        Assert.All(crate.GetComponents<Collider2D>(), c => Assert.True(c.enabled));
    }

    [Fact]
    public void UsePicksUpTheKey()
    {
        NewGame();
        // Half a second of walking right ends close enough to the key for Use to take it; the key
        // object goes away and Data.keys counts it.
        Run("axis Horizontal 1", "wait 0.5", "axis Horizontal 0", "press Use");
        Assert.Equal(1, Data.keys);
        Assert.Null(Host.Find("Key"));
    }

    [Fact]
    public void NumberKeysAndWheelEquipOwnedItems()
    {
        // Keys 1 and 2 select slots 0 and 1; scrolling down steps from slot 1 to 0, and scrolling
        // up steps back to 1.
        NewGame();
        Take(25);
        Take(30);
        Run("press 1");
        Assert.Equal(0, Player.equipped);
        Assert.True(Player.items[0].gameObject.activeSelf);
        Run("press 2");
        Assert.Equal(1, Player.equipped);
        Run("axis Mouse ScrollWheel -1", "wait 0.02", "axis Mouse ScrollWheel 0");
        Assert.Equal(0, Player.equipped);
        Run("axis Mouse ScrollWheel 1", "wait 0.02", "axis Mouse ScrollWheel 0");
        Assert.Equal(1, Player.equipped);
    }

    [Fact]
    public void Fire1ShootsABulletFromTheClip()
    {
        // The pistol and its ammo are taken, then a reload fills the clip to 8, so one shot leaves
        // 7 and produces one bullet, one casing and the shot clip on source 2.
        NewGame();
        Take(30);
        Take(35);
        Run("press Reload", "wait 1.5");
        Aim("1919 540");
        Run("press Fire1");
        Assert.Equal(7, Data.ammoInClip[0]);
        Assert.Equal(1, Count("Bullet(Clone)"));
        Assert.Equal(1, Count("Bullet Casing(Clone)"));
        Assert.Equal("Pistol Shot", Sound(2));
    }

    [Fact]
    public void BulletsDamageTheEnemy()
    {
        NewGame();
        // From x -38, aiming left, one pistol bullet takes the zombie from 100 to 85.
        Arm(0, 8);
        At(-38);
        Aim("0 540");
        Run("press Fire1", "wait 0.1");
        Assert.Equal(85, Get<Enemy>("Zombie").health);
    }

    [Fact]
    public void ReloadFillsTheClipFromAmmo()
    {
        NewGame();
        // Worked case: an empty clip with 20 in reserve takes 8, which leaves 8 in the clip and 12
        // in reserve.
        Arm(0, 0, 20);
        Run("press Reload", "wait 1.5");
        Assert.Equal(8, Data.ammoInClip[0]);
        Assert.Equal(12, Data.ammo[0]);
        Arm(0, 2, 5);  // less in reserve than the clip lacks
        Run("press Reload", "wait 1.5");
        // 2 in the clip plus all 5 from the reserve gives 7, with 0 left.
        Assert.Equal((7, 0), (Data.ammoInClip[0], Data.ammo[0]));
    }

    [Fact]
    public void MiddleMouseSweepHitsTheBoss()
    {
        NewGame();
        // Taking the pickup at 85 swaps the melee weapon to the bat; from x 93 one sweep brings
        // the boss from 200 to 25.
        Take(85);
        Assert.Equal("Bat", Player.melee.meleeName);
        At(93);
        Run("press Middle Mouse");
        Assert.Equal(200 - 5 * 35, Get<Boss>("Boss").health);  // five of the bat's eight rays meet the boss
        Assert.Equal("Bat Hit", Sound(0));
    }

    [Fact]
    public void Fire1WithTheMedkitHeals()
    {
        NewGame();
        Take(60);
        Take(65);
        // Worked case: 100 minus 60 leaves 40, and one heal brings it to 90, so a heal adds 50
        // here and uses up the only heal ammo.
        Run("call Player Damage 60", "wait 0.5", "press Fire1");
        Assert.Equal(90, Data.health);
        Assert.Equal(0, Data.healAmmo);
    }

    [Fact]
    public void UseLiftsAndFire1ThrowsTheCrate()
    {
        NewGame();
        // With the mouse at screen x 0 the throw heads left: starting from x 70, the crate passes
        // x 68 within 0.3 s and is still moving left.
        At(70);
        Run("mouse 0 1000", "press Use", "wait 0.5");
        var crate = Host.Find("Crate");
        Assert.Equal(crate, Player.heldThrowable?.gameObject);
        Assert.Equal(0, crate.GetComponent<Rigidbody2D>().gravityScale);
        Run("press Fire1", "wait 0.3");
        Assert.Null(Player.heldThrowable);
        Assert.True(crate.transform.position.x < 68);
        Assert.True(crate.GetComponent<Rigidbody2D>().velocity.x < 0);
    }

    [Fact]
    public void UseOpensTheNoteAndWalkingAwayClosesIt()
    {
        NewGame();
        var gui = GameManager.gui;
        // The note lies to the left of the start; walking further left takes the player out of
        // range, and the note panel closes.
        Run("axis Horizontal -1", "wait 0.5", "axis Horizontal 0", "press Use");
        Assert.True(gui.note.activeSelf);
        Assert.Equal("Diary", gui.noteTitleText.text);
        Assert.StartsWith("Day 1", gui.noteBodyText.text);
        Walk(-1);
        Assert.False(gui.note.activeSelf);
    }

    [Fact]
    public void DamageAndHardLandingsHurtThePlayer()
    {
        NewGame();
        // Worked case: 100 minus 30 gives 70, and the drop from y 33 then costs between 20 and 30
        // more.
        Run("call Player Damage 30");
        Assert.Equal(70, Data.health);
        At(0, 33);
        Run("wait 3");
        Assert.InRange(Data.health, 40, 50);  // landing at about 25 units/s
        Run($"call Player Damage {Data.health}", "call Player Damage 10", "wait 0.1");  // a hit during the death
        // Splitting on the marker yields one more piece than there are occurrences, so a single
        // piece after Skip(1) means the death was logged once, even with the extra hit.
        Assert.Single(Log.Split("Analytics: Die").Skip(1));
    }

    [Fact]
    public void FootStepPlaysTheSurfaceClip()
    {
        NewGame();
        // The step clip on source 1 follows the ground under the player: the start, x 35 and x -10
        // each give a different clip, and there is a 1 s wait at -10 before the step.
        Run("call Player FootStep");
        Assert.Equal("Step Outside", Sound(1));
        At(35);
        Run("call Player FootStep");
        Assert.Equal("Step Metal", Sound(1));
        At(-10);
        Run("wait 1", "call Player FootStep");
        Assert.Equal("Step Inside", Sound(1));
    }

    // ---- rules ----

    [Fact]
    public void SpeedFollowsDifficultyAndAimingSlowsOnlyWhenTheDifficultySaysSo()
    {
        NewGame();
        // The base speed is measured at the starting difficulty, and the others are compared as
        // ratios so the checks hold whatever the absolute speed. Difficulty 0 walks about 1.2
        // times as fast, difficulty 1 while aiming matches the base, and difficulty 2 while aiming
        // gives about 0.45.
        float normal = Walk(-1);
        Difficulty(0);
        Assert.InRange(Walk(1) / normal, 1.15f, 1.25f);
        Difficulty(1);
        Arm(0, 8);
        Aim("0 540");
        Assert.True(Player.aiming);
        Assert.InRange(Walk(-1) / normal, 0.95f, 1.05f);
        Difficulty(2);
        Assert.InRange(Walk(1) / normal, 0.4f, 0.5f);  // 0.9 speed, halved while aiming
    }

    [Fact]
    public void EachPickupFillsItsPlayerData()
    {
        // Each Take is followed by the Data field it should fill; taking the candle selects slot
        // 0, and taking the medkit selects slot 2.
        NewGame();
        Take(35);  // ammo with no gun adds nothing
        Assert.True(Data.ammo.All(a => a == 0));
        Assert.Null(Host.Find("Ammo"));
        Take(15);
        Assert.Equal(1, Data.specialKeys);
        Take(25);
        Assert.True(Data.hasCandle);
        Assert.Equal(0, Player.equipped);
        Take(60);
        Assert.True(Data.hasMedkit);
        Assert.Equal(2, Player.equipped);
        Take(65);
        Assert.Equal(1, Data.healAmmo);
        Take(80);
        Take(90);  // the ammo box fills only the gun in hand
        // 24 in gun 2's reserve and a total of 24 across all guns show that nothing went to any
        // other gun.
        Assert.Equal(24, Data.ammo[2]);
        Assert.Equal(24, Data.ammo.Sum());
    }

    [Fact]
    public void ANewGunOrMeleeDropsTheOldOne()
    {
        NewGame();
        // The first gun replaces nothing, so no pistol copy is dropped. Taking the gun at 80 sets
        // Data.gun to 2 and leaves a pistol copy at x 80, and the knife and bat pickups repeat
        // this for melee at x 85.
        Take(30);
        Assert.Equal(0, Count("Pistol(Clone)"));
        Take(80);
        Assert.Equal(2, Data.gun);
        Assert.Equal(80, Host.Find("Pistol(Clone)").transform.position.x);
        Take(40);
        Take(85);
        Assert.Equal(1, Data.melee);
        Assert.Equal("Bat", Player.melee.meleeName);
        Assert.Equal(85, Host.Find("Knife(Clone)").transform.position.x);
    }

    [Fact]
    public void EquipRefusesWhatThePlayerDoesNotOwn()
    {
        NewGame();
        // With nothing owned, each number key and the wheel leave equipped at -1.
        foreach (var key in new[] { "1", "2", "3" })
        {
            Run("press " + key);
            Assert.Equal(-1, Player.equipped);
        }
        Run("axis Mouse ScrollWheel 1", "wait 0.02", "axis Mouse ScrollWheel 0");
        Assert.Equal(-1, Player.equipped);
        Take(25);
        // After the candle is taken, pressing a slot that is not owned unequips whatever was held,
        // so equipped is -1 and every item object is inactive.
        Run("press 3");
        Assert.Equal(-1, Player.equipped);
        Assert.All(Player.items, i => Assert.False(i.gameObject.activeSelf));
    }

    [Fact]
    public void SemiAutomaticBurstAndAutomaticFire()
    {
        NewGame();
        Aim("1919 540");
        Arm(0, 8);
        // Holding fire with gun 0 shoots once (8 to 7), and one press with gun 5 shoots three
        // times (24 to 21). Holding gun 2 for 1 s shoots between 5 and 15 times, and no more
        // rounds leave the clip after release.
        Run("hold Fire1", "wait 1", "release Fire1");
        Assert.Equal(7, Data.ammoInClip[0]);
        Arm(5, 24);
        Run("press Fire1", "wait 1");
        Assert.Equal(21, Data.ammoInClip[5]);
        Arm(2, 30);
        Run("hold Fire1", "wait 1", "release Fire1");
        Assert.InRange(Data.ammoInClip[2], 15, 25);
        int left = Data.ammoInClip[2];
        Run("wait 0.5");
        Assert.Equal(left, Data.ammoInClip[2]);
    }

    [Fact]
    public void AnEmptyClipPlaysTheNoAmmoSound()
    {
        NewGame();
        // An empty clip with 20 in reserve must still not fire: the dry clip plays on source 0 and
        // no bullet appears.
        Arm(0, 0, 20);
        Aim("1919 540");
        Run("press Fire1", "wait 0.1");
        Assert.Equal("Dry Fire", Sound(0));
        Assert.Equal(0, Count("Bullet(Clone)"));
    }

    [Fact]
    public void LaserSightOnlyOnLaserGunsAndNoCasingsWithoutAPrefab()
    {
        NewGame();
        // Gun 6 brings a laser sight, and switching to slot 0 removes it; gun 9 spends a round (50
        // to 49) but produces no casing.
        Arm(0, 8);
        Aim("1919 540");
        Assert.Equal(0, Count("Laser Sight(Clone)"));
        Arm(6, 5);
        Assert.Equal(1, Count("Laser Sight(Clone)"));
        Run("press 1", "wait 0.1");
        Assert.Equal(0, Count("Laser Sight(Clone)"));
        Arm(9, 50);
        Run("press Fire1");
        Assert.Equal(49, Data.ammoInClip[9]);
        Assert.Equal(0, Count("Bullet Casing(Clone)"));
    }

    [Fact]
    public void ShotsAlertOnlyEnemiesInEarshot()
    {
        NewGame();
        var zombie = Get<Enemy>("Zombie");
        zombie.speed = Vector2.zero;  // no wandering out of earshot
        Arm(0, 8);
        Aim("1919 540");
        Run("press Fire1", "wait 0.1");
        // A cooldown of 0 means the first shot, fired from the start, did not alert the zombie;
        // the shot from x -27 does, which leaves a cooldown between 590 and 600.
        Assert.Equal(0, zombie.cooldown);
        At(-27);
        Run("wait 0.5", "press Fire1");
        Assert.InRange(zombie.cooldown, 590, 600);
    }

    [Fact]
    public void HeadshotsMultiplyDamage()
    {
        NewGame();
        var zombie = Get<Enemy>("Zombie");
        zombie.speed = Vector2.zero;  // keep the head where the aim is; shoot before its first attack (3 s)
        Arm(0, 8);
        At(-38);
        // Aiming at y 650 instead of 540 raises the shot to the head, which deals 45 damage and
        // logs a headshot. On the boss a body shot deals 18 and a head shot 45.
        Aim("0 650");
        Run("press Fire1", "wait 0.1");
        Assert.Equal(100 - 45, zombie.health);
        Assert.Contains("Headshot Enemy", Log);
        var boss = Get<Boss>("Boss");
        At(85);
        Aim("1919 540");
        Run("press Fire1", "wait 0.5");
        Assert.Equal(200 - 18, boss.health);  // a boss takes 1.25 times the gun's damage
        Aim("1919 760");
        Run("press Fire1", "wait 0.5");
        Assert.Equal(200 - 18 - 45, boss.health);
        Assert.Contains("Headshot Boss", Log);
    }

    [Fact]
    public void BulletsMurderTheDeadBossDamageDestroyablesAndStopEnemyBullets()
    {
        NewGame();
        Arm(0, 8);
        Aim("1919 540");
        // The enemy bullet is placed in the pistol shot's path. A destroyed Unity object converts
        // to false, which is what Assert.False checks.
        var bullet = Object.Instantiate(Get<Enemy>("Zombie").attacks[0].prefab, new Vector3(3, 1.2f), Quaternion.identity);
        Run("press Fire1", "wait 0.1");
        Assert.False(bullet);  // untouched it would live about 19 frames
        At(70);
        Run("wait 0.5", "press Fire1", "wait 0.1");
        // The barrel's 30 health minus one 18-damage bullet leaves 12.
        Assert.Equal(30 - 18, Get<Destroyable>("Barrel").health);
        At(-26);
        Aim("0 540");
        Run("press Fire1", "wait 0.1");
        // From x -26, aiming left, the shot hits the dead boss; this counts as a boss kill and
        // logs the murder line.
        Assert.Equal(1, Data.bossesKilled);
        Assert.Contains("The player is a murderer.", Log);
    }

    [Fact]
    public void BulletsRicochetOffUntouchables()
    {
        NewGame();
        Arm(0, 8);
        Aim("1919 540");
        Run("press Fire1", "wait 0.1");
        // A ricochet spawns a copy of the bullet copy, hence the doubled suffix. The level shot
        // makes none, and the shot aimed at mouse 0 1080 makes one.
        Assert.Equal(0, Count("Bullet(Clone)(Clone)"));
        Aim("0 1080");
        Run("press Fire1", "wait 0.1");
        Assert.Equal(1, Count("Bullet(Clone)(Clone)"));
    }

    [Fact]
    public void ContinueChanceLetsABulletHitAgainUpToMaxContinues()
    {
        NewGame();
        var boss = Get<Boss>("Boss");
        var sniper = GameManager.control.guns[6];
        // The sniper's settings are changed on the shared control object, so the second shot uses
        // chance 1 to force every continue. Worked case: the first shot leaves 75, and the second
        // expects 75 - 375 = -300, below zero, so the boss must be dead.
        sniper.continueChance = 0;
        Arm(6, 5);
        At(85);
        Aim("1919 540");
        Run("press Fire1", "wait 1.1");
        Assert.Equal(200 - 125, boss.health);
        sniper.continueChance = 1;
        Run("press Fire1", "wait 0.5");
        Assert.Equal(75 - 3 * 125, boss.health);  // the hit plus maxContinues more
        Assert.True(boss.dead);
    }

    [Fact]
    public void ShotgunReloadsBulletByBullet()
    {
        NewGame();
        // After 1.1 s two shells are in (clip 0 to 2, reserve 20 to 18), and 3 s later the clip is
        // full at 6 with the end clip playing. With 4 loaded and 1 in reserve, the reload stops at
        // 5 when the reserve runs out.
        Arm(1, 0, 20);
        Run("press Reload", "wait 1.1");
        Assert.Equal(2, Data.ammoInClip[1]);
        Assert.Equal(18, Data.ammo[1]);
        Run("wait 3");
        Assert.Equal(6, Data.ammoInClip[1]);
        Assert.Equal("Shotgun Reload End", Sound(0));
        Arm(1, 4, 1);
        Run("press Reload", "wait 2");
        Assert.Equal((5, 0), (Data.ammoInClip[1], Data.ammo[1]));
    }

    [Fact]
    public void ReloadDiscardsTheClipOnlyWhenTheDifficultySaysSo()
    {
        NewGame();
        // The default difficulty keeps the 5 loaded rounds and adds 3 (reserve 20 to 17);
        // difficulty 2 throws them away and draws a full 8 (20 to 12).
        Arm(0, 5, 20);
        Run("press Reload", "wait 1.5");
        Assert.Equal(8, Data.ammoInClip[0]);
        Assert.Equal(17, Data.ammo[0]);
        Difficulty(2);
        Arm(0, 5, 20);
        Run("press Reload", "wait 1.5");
        Assert.Equal(8, Data.ammoInClip[0]);
        Assert.Equal(12, Data.ammo[0]);
    }

    [Fact]
    public void MeleeKnocksEnemyBulletsAway()
    {
        NewGame();
        Take(40);
        At(0);
        // The enemy bullet sits beside the player at (1, 2), and one melee sweep must destroy it.
        var bullet = Object.Instantiate(Get<Enemy>("Zombie").attacks[0].prefab, new Vector3(1, 2), Quaternion.identity);
        Run("press Middle Mouse");
        Assert.False(bullet);
    }

    [Fact]
    public void HealthCapAppliesOnlyWhenTheDifficultyUsesIt()
    {
        NewGame();
        Run("call Player Damage 30");
        Take(60);
        Run("press Fire1");  // no heal ammo yet
        Assert.Equal(70, Data.health);
        Take(65);
        // 70 plus 50 would be 120, but the cap holds it at 100. At difficulty 0, the heal after
        // another 30 damage reaches 145, above 100.
        Run("wait 0.5", "press Fire1");
        Assert.Equal(100, Data.health);
        Difficulty(0);
        Data.healAmmo = 1;
        Run("call Player Damage 30", "wait 1", "press Fire1");
        Assert.Equal(145, Data.health);
    }

    [Fact]
    public void LowLandingsDoNoDamage()
    {
        NewGame();
        // A drop from y 10 lands at y 0 with full health.
        At(0, 10);
        Run("wait 2");
        Assert.Equal(100, Data.health);
        Assert.InRange(Pl.transform.position.y, -0.1f, 0.1f);
    }
}
