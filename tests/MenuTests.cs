/*
 * Drives the game through text commands as a player would. The helpers wrap Commands.Run scripts
 * that press keys, set input axes, call methods on named objects and let game time pass. The tests
 * then read PlayerData, scene names, HUD widgets and the files in the temporary save folder.
 * Restart resets the engine but keeps that folder, so a test can check what a later run reads
 * back. Each test begins on the engine prepared by GameTest's constructor.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Xunit;

// New game, save, load, death, dynamic difficulty, pause menu, settings, HUD, level change, debug.
public class MenuTests : GameTest
{
    static GameManager Gm => GameManager.control;
    static string Scene => SceneManager.GetActiveScene().name;
    static float PlayerX => Host.Find("Player").transform.position.x;
    /// <summary>
    /// Holding the axis and then setting it back to 0 stops the player, so the distance covered
    /// depends on the wait. TakeKey's half second is enough to reach the key from a new game's
    /// start at 0.
    /// </summary>
    static void Walk(float seconds, int dir = 1) => Run("axis Horizontal " + dir, "wait " + seconds, "axis Horizontal 0");
    static void TakeKey() { Walk(0.5f); Run("press Use", "wait 0.2"); }  // the key at 5
    static void Restart() { Host.Reset(); Commands.Start(); }  // the next run, same save folder
    static void Endless() => Run("call GameManager GoToScene LEVEL ENDLESS", "wait 0.3");
    /// <summary>
    /// Runs GoToScene on the tutorial with a chosen type, skipping the walk into a trigger; the
    /// short wait lets the coroutine load the scene.
    /// </summary>
    static void GoTo(int type) { Gm.StartCoroutine(Gm.GoToScene("LEVEL TUTORIAL", type)); Run("wait 0.2"); }
    static void Die() => Run("call Player Damage 100", "wait 1.5");
    /// <summary>
    /// Placing the player at 106 and walking for one second enters the tutorial's next-level
    /// trigger, as NextLevelTriggerFadesOutAndLoadsItsScene shows.
    /// </summary>
    static void NextLevel() { Host.Find("Player").transform.position = new Vector3(106, 0); Walk(1); }
    static float Cutoff => SoundManager.sound.mixer.parameters["Master Cutoff Freq"];
    static string Text(string name) => Get<TextMeshProUGUI>(name).text;
    static Image Img(string name) => Get<Image>(name);
    static string[] Items => Host.Objects.Select(o => o.GetComponent<Item>()).Where(i => i != null).Select(i => i.itemName).ToArray();
    string Save(string file = "Save.ken") => Path.Combine(saves, file);
    /// <summary>
    /// Reads and parses the JSON the game wrote into this test's folder; Save.ken is the default
    /// file name.
    /// </summary>
    SaveData Saved(string file = "Save.ken") => JsonUtility.FromJson<SaveData>(File.ReadAllText(Save(file)));

    [Fact]
    public void NewGameLoadsTheTutorialWithFreshPlayerData()
    {
        // Set before NewGame so the checks below show that new player data replaces it.
        Data.keys = 5;
        NewGame();
        Assert.Equal("LEVEL TUTORIAL", SceneManager.GetActiveScene().name);
        Assert.Equal(0, Data.keys);
        Assert.Equal(100, Data.health);
        Assert.NotNull(Host.Find("Player"));
    }

    [Fact]
    public void PauseMenuAndPickupSave()
    {
        NewGame();
        // With True, the save goes to Save.ken.json and Save.ken stays absent; False writes
        // Save.ken, which the later checks read.
        Run("call GUI Save True");
        Assert.Equal("LEVEL TUTORIAL", Saved("Save.ken.json").playerData.scene);
        Assert.False(File.Exists(Save()));
        TakeKey();
        Assert.Equal(1, Saved().playerData.keys);
        // Picking up the key saves at once, and the taken key is left out of the saved items.
        Assert.DoesNotContain(Saved().itemData, i => i.itemName == "Key");
        Walk(0.3f, -1);
        Run("call GUI Save False");
        // Walking back for 0.3 s from the key at 5 leaves the player below 4, and the manual save
        // records that exact x.
        Assert.Equal(PlayerX, Saved().playerData.playerX, 2);
        Assert.True(PlayerX < 4);
    }

    [Fact]
    public void LoadRestoresSceneDoorsItemsAndPlayer()
    {
        NewGame();
        TakeKey();
        Walk(1);  // the bump opens Door Locked with the key, which saves
        Host.Find("Crate").transform.position = new Vector3(30, 0.5f);
        Host.Find("Player").transform.position = new Vector3(44, 0);
        Run("wait 0.1", "press Use", "wait 4", "press 1", "wait 3");  // the dialog's end saves
        Assert.Contains("Started save from end of dialog", Log);
        // The x read here comes from the dialog-end save, so the position check after loading
        // compares against the last save.
        float x = Saved().playerData.playerX;
        Restart();
        // Restart wipes the engine but keeps the save folder, so everything checked below comes
        // from Save.ken.
        Run("call GameManager Load False", "wait 0.5");
        Assert.Equal(new[] { "Bless you!" }, Get<DialogGenerator>("Old Man").currentDialog.dialog);
        // The crate moved to 30 comes back as a spawned clone at that x, so items are rebuilt from
        // the save.
        Assert.Equal(30, Host.Find("Crate(Clone)").transform.position.x, 1);
        Assert.Equal("LEVEL TUTORIAL", Scene);
        Assert.Equal(x, PlayerX, 2);
        // No keys remain because the one taken was spent on Door Locked before the later saves.
        Assert.Equal(0, Data.keys);
        Assert.True(Get<Door>("Door Locked").open);
        Assert.False(Get<Door>("Door Special").open);
        Assert.DoesNotContain("Key", Items);
        Assert.Contains("Special Key", Items);
        Assert.Single(Host.Objects, o => o.activeInHierarchy && o.GetComponent<Enemy>() != null);
        Assert.False(Gm.loading);
    }

    [Fact]
    public void DeathRunsOnDieAndLoadsTheSave()
    {
        NewGame();
        TakeKey();  // saves at 5 with a key
        Walk(0.4f, -1);
        // Cleared after the save, so a key count of 1 after death can only come from loading
        // Save.ken.
        Data.keys = 0;
        Run("call Player Damage 100", "wait 0.1");
        Assert.Contains("Analytics: Die {Level: LEVEL TUTORIAL}", Log);
        // Checked 0.1 s after the fatal damage, before the 1.5 s wait in which the save is loaded.
        Assert.True(Get<AudioSource>("GameManager").isPlaying);
        Run("wait 1.5");
        Assert.Equal(100, Data.health);
        Assert.Equal(1, Data.keys);
        Assert.Equal(5, PlayerX, 0);
    }

    [Fact]
    public void DeathInEndlessRestartsTheLevelCountingADeath()
    {
        Endless();
        var player = Host.Find("Player");
        Die();
        Assert.Contains("Analytics: Die {Level: LEVEL ENDLESS}", Log);
        Assert.Equal(1, Data.deaths);
        Assert.Equal("LEVEL ENDLESS", Scene);
        // The == comparison is true because the old player object was destroyed when the level
        // restarted.
        Assert.True(player == null);
        Assert.Equal(100, Data.health);
        // Endless deaths are counted in PlayerData but leave no save file behind.
        Assert.False(File.Exists(Save()));
    }

    [Fact]
    public void TwoDeathsStepTheDifficultyDown()
    {
        Endless();
        Die();
        Assert.Equal(1, Gm.difficulty.enemyDamageMultiplier);
        Die();
        Assert.Equal(0.5f, Gm.difficulty.enemyDamageMultiplier);
        Assert.Equal(1.2f, Gm.difficulty.playerSpeedMultiplier);
        Assert.Equal(1, Gm.difficulties[1].enemyDamageMultiplier);  // the Normal entry keeps its values
    }

    [Fact]
    public void TwoWinsStepTheDifficultyUpUnlessDynamicDifficultyIsOff()
    {
        NewGame();
        NextLevel();
        // After one win the multiplier is still 1; a second win in a row raises it to 1.5.
        Assert.Equal(1, Gm.difficulty.enemyDamageMultiplier);
        NextLevel();
        Assert.Equal(1.5f, Gm.difficulty.enemyDamageMultiplier);
        Restart();
        // In the new run the toggle turns dynamic difficulty off, so four scene changes of types 2
        // and 1 leave the multiplier at 1.
        Run("call Settings ToggleValue Dynamic Difficulty");
        NewGame();
        GoTo(2);
        GoTo(2);
        GoTo(1);
        GoTo(1);
        Assert.Equal(1, Gm.difficulty.enemyDamageMultiplier);
    }

    [Fact]
    public void CancelPausesAndUnpauses()
    {
        NewGame();
        var gui = Get<GameGuiManager>("GUI");
        // The two-second waits only need to carry the time scale and the mixer cutoff past the
        // bounds the checks use, not to exact values.
        Run("press Cancel", "wait 2");
        Assert.True(gui.paused);
        Assert.True(Host.Find("Pause Menu").activeSelf);
        Assert.True(Time.timeScale < 0.05f);
        Assert.True(Cutoff < 1000);
        Run("press Cancel", "wait 2");
        Assert.False(gui.paused);
        Assert.False(Host.Find("Pause Menu").activeSelf);
        Assert.True(Time.timeScale > 0.95f);
        Assert.True(Cutoff > 20000);
    }

    [Fact]
    public void PauseReloadRestoresTheTempSaveAndMainMenuLeaves()
    {
        NewGame();
        TakeKey();
        Run("press Cancel", "call GUI Reload", "wait 0.2");
        Assert.Equal("LEVEL TUTORIAL", Scene);
        Assert.Equal(0, Data.keys);  // TempSave.ken from New
        // The key is back in the scene because the temporary save was written before it was taken.
        Assert.Contains("Key", Items);
        Run("press Cancel", "wait 1", "call GUI MainMenu", "wait 0.2");
        Assert.Equal("MainMenu", Scene);
        // Leaving for the main menu from the pause menu sets the time scale back to 1.
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void SettingsApplyAndSurviveARestart()
    {
        // Each setting is changed through its widget or the Settings call, and the checks confirm
        // it takes effect immediately, before any restart.
        Run("call Settings ToggleValue Bloom", "set Master Volume Slider value 0.5", "set Pixel Light Count Input text 8",
            "set Health Dropdown value 1", "set Difficulty Dropdown value 2");
        Gm.postProcessing.profile.TryGetSettings(out Bloom bloom);
        Assert.False(bloom.enabled.value);
        Assert.Equal("FALSE", Text("Bloom Toggle"));
        Assert.Equal(0.5f, SoundManager.sound.mixer.parameters["Master Volume"]);
        Assert.Equal(8, QualitySettings.pixelLightCount);
        Assert.Equal(1, Gm.settings.healthBar);
        Assert.Equal("Hard", Gm.difficulty.name);
        // quit writes Settings.json into the save folder; the checks after Restart read the values
        // back from the new run's widgets.
        Run("quit");
        Assert.True(File.Exists(Save("Settings.json")));
        Restart();
        Assert.False(Gm.settings.bloom);
        Assert.Equal("FALSE", Text("Bloom Toggle"));
        Assert.Equal(0.5f, Get<Slider>("Master Volume Slider").value);
        Assert.Equal("8", Get<TMP_InputField>("Pixel Light Count Input").text);
        Assert.Equal(2, Get<TMP_Dropdown>("Difficulty Dropdown").value);
        Assert.Equal("Hard", Gm.difficulty.name);
    }

    [Fact]
    public void PixelLightTextThatIsNotANumberChangesNothing()
    {
        // Neither abc nor empty text is a number, so both the setting and the quality value stay
        // at the 6 set first.
        Run("set Pixel Light Count Input text 6", "set Pixel Light Count Input text abc", "set Pixel Light Count Input text");
        Assert.Equal(6, Gm.settings.pixelLightCount);
        Assert.Equal(6, QualitySettings.pixelLightCount);
    }

    [Fact]
    public void HudShowsAmmoKeysHealthBloodReputationAndItem()
    {
        NewGame();
        Data.gun = 0; Data.ammo[0] = 16; Data.ammoInClip[0] = 8;
        Data.keys = 2; Data.specialKeys = 1; Data.reputation = -5; Data.health = 40;
        // press 2 selects the gun, and the short wait lets the HUD redraw from the PlayerData set
        // above.
        Run("press 2", "wait 0.1");
        Assert.Equal(("16", "8"), (Text("Ammo Text"), Text("Clip Text")));
        Assert.Equal(("2", "1", "-5"), (Text("Keys Text"), Text("Special Keys Text"), Text("Reputation Text")));
        Assert.True(Img("Item Icon").enabled);
        Assert.Equal("Pistol", Img("Item Icon").sprite.name);
        // Health of 40 shows as a fill of 0.4.
        Assert.Equal(0.4f, Img("Health").fillAmount, 3);
        Assert.True(Host.Find("Health").activeSelf);
        Assert.Equal(0.2168f, Img("Screen Blood").color.a, 3);
        // healthBar 1 swaps the bar for the ring, and 2 hides both.
        Gm.settings.healthBar = 1;
        Run("wait 0.1");
        Assert.False(Host.Find("Health").activeSelf);
        Assert.Equal(0.4f, Img("Health Ring").fillAmount, 3);
        Gm.settings.healthBar = 2;
        Run("wait 0.1");
        Assert.False(Host.Find("Health Ring").activeSelf || Host.Find("Health").activeSelf);
    }

    [Fact]
    public void HudCountsClipsExceptPerBulletGunsAndShowsHeals()
    {
        NewGame();
        Gm.settings.showAmmoAsClips = true;
        Data.gun = 0; Data.ammo[0] = 16;
        Run("press 2", "wait 0.1");
        // With clips shown, the pistol's 16 rounds read as 2, while gun 1's 12 stay a bullet
        // count.
        Assert.Equal("2", Text("Ammo Text"));
        Assert.Equal("Pistol Clip", Img("Clip Icon").sprite.name);
        Data.gun = 1; Data.ammo[1] = 12;
        Run("press 2", "wait 0.1");
        Assert.Equal("12", Text("Ammo Text"));
        Data.hasMedkit = true; Data.healAmmo = 3;
        Run("press 3", "wait 0.1");
        // The heal slot leaves the ammo text empty, puts the heal count in the clip text and hides
        // the clip icon.
        Assert.Equal(("", "3"), (Text("Ammo Text"), Text("Clip Text")));
        Assert.Equal("Heal Icon", Img("Bullet Icon").sprite.name);
        Assert.False(Img("Clip Icon").enabled);
    }

    [Fact]
    public void NextLevelTriggerFadesOutAndLoadsItsScene()
    {
        NewGame();
        var fade = Get<Animator>("GUI");
        Host.Find("Player").transform.position = new Vector3(106, 0);
        Walk(1);
        // By the time LEVEL 2 is active, FadeOut has been set on the GUI animator.
        Assert.True(fade.parameters.ContainsKey("FadeOut"));
        Assert.Equal("LEVEL 2", Scene);
        Assert.NotNull(Host.Find("Player"));
        Assert.Contains("Going to scene: LEVEL 2", Log);
        Assert.Equal("LEVEL 2", Data.scene);
    }

    [Fact]
    public void DebugCommandsWorkOnlyWithTheSetting()
    {
        NewGame();
        // Debug keys do nothing until the Debug Commands setting is on.
        Run("press k");
        Assert.Equal(0, Data.keys);
        Run("call GUI MainMenu", "wait 0.2", "call Settings ToggleValue Debug Commands");
        NewGame();
        // Debug actions combine a held key with a press: g with 0 picks gun 0, and g with left
        // shift fills pistol ammo to 24 while gun 1's stays at 0.
        Run("hold g", "press 0", "release g");
        Assert.Equal(0, Data.gun);
        Assert.Equal("Pistol", Img("Item Icon").sprite.name);
        Run("hold g", "hold left shift", "wait 0.02", "release g", "release left shift");
        Assert.Equal(24, Data.ammo[0]);
        Assert.Equal(0, Data.ammo[1]);
        // b with 1 gives the Bat, and c gives the candle.
        Run("hold b", "press 1", "release b", "press c");
        Assert.Equal("Bat", Get<Player2D>("Player").melee.meleeName);
        Assert.True(Data.hasCandle);
        // Together, the shifted and plain presses of m and k leave a medkit, one heal, one special
        // key and one key.
        Run("press m", "hold left shift", "press m", "press k", "release left shift", "press k");
        Assert.True(Data.hasMedkit);
        Assert.Equal((1, 1, 1), (Data.healAmmo, Data.specialKeys, Data.keys));
        // With the cursor at 1919, 540, pressing x leaves the player between 8.5 and 9.2.
        Run("mouse 1919 540", "press x");
        Assert.InRange(PlayerX, 8.5f, 9.2f);
        Endless();
        int wave = GameManager.endlessSpawner.currentWave;
        // n advances the endless spawner by exactly one wave.
        Run("press n");
        Assert.Equal(wave + 1, GameManager.endlessSpawner.currentWave);
    }

    [Fact]
    public void EndlessModeSavesNothing()
    {
        Endless();
        Walk(0.4f);
        // A pickup and both kinds of manual save run in endless mode, yet no Save.ken file of any
        // extension appears.
        Run("press Use", "wait 0.2", "call GUI Save False", "call GUI Save True");
        Assert.Equal(0, Data.gun);
        Assert.Empty(Directory.GetFiles(saves, "Save.ken*"));
    }

    [Fact]
    public void LoadWithoutTheChosenSaveStartsANewGame()
    {
        Data.keys = 5;
        // With no Save.ken present, Load False starts a new game, resetting the keys that were set
        // to 5.
        Run("call GameManager Load False", "wait 0.2");
        Assert.Equal("LEVEL TUTORIAL", Scene);
        Assert.Equal(0, Data.keys);
        TakeKey();  // writes Save.ken only
        // Load True reads Save.ken.json, which was never written, so a new game starts again at x
        // 0 with no keys; Load False then finds the Save.ken written by the pickup.
        Run("call GameManager Load True", "wait 0.2");
        Assert.Equal(0, Data.keys);
        Assert.Equal(0, PlayerX, 1);
        Run("call GameManager Load False", "wait 0.2");
        Assert.Equal(1, Data.keys);
    }
}
