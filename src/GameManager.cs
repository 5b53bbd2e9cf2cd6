/*
 * Central controller that lives across scene loads and exposes itself and other managers through
 * static fields. It owns player progress, settings and the registry of ObjectPos components. Save
 * walks that registry to write Save.ken, and Load reads the file back, raises the loading flag and
 * starts a scene change. GoToScene loads scenes asynchronously and counts wins and deaths, which
 * shift the working Difficulty copy by one step when dynamic difficulty is on. OnLevelLoad, hooked
 * in Start, resets state for the main menu and endless level and reapplies settings.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cinemachine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using Menus;

/// <summary>
/// Player progress, written alone to TempSave.ken and inside SaveData to Save.ken.
/// </summary>
[System.Serializable]
public class PlayerData
{
    public int health = 100;
    public int reputation;
    /// <summary>
    /// The default length is 9, but ResetPlayerData replaces both ammo arrays with ones sized to
    /// guns.Length, one slot per gun.
    /// </summary>
    public int[] ammo = new int[9];
    public int[] ammoInClip = new int[9];
    /// <summary>
    /// Both start at -1, which is not a valid index into guns or melees.
    /// </summary>
    public int gun = -1;
    public int melee = -1;
    public int keys;
    public int specialKeys;
    public int healAmmo;
    public bool hasCandle;
    public bool hasMedkit;

    public int bossesKilled;

    public string scene;

    /// <summary>
    /// deaths and wins drive dynamic difficulty in GoToScene; a win clears deaths and a loss clears
    /// wins.
    /// </summary>
    public int deaths;
    public int wins;

    public float playerX;
    public float playerY;
    public float playerZ;

    public float time;
}

/// <summary>
/// Saved state shared by every ObjectPos: transform, name, sibling index, id and whether it was
/// spawned at runtime.
/// </summary>
[System.Serializable]
public class ObjectData
{
    public string name = "Object";

    public int index;
    public int id;

    public float posX;
    public float posY;
    public float posZ;

    public float rotX;
    public float rotY;
    public float rotZ;

    public bool instantiated;
}

[System.Serializable]
public class EntityData : ObjectData
{
    public int health;

    public bool dead;
}

[System.Serializable]
public class ItemData : ObjectData
{
    public int type;
    public string itemName;
    public bool destroyOnPickup;

    public bool disabled;
}

[System.Serializable]
public class EnemyData : EntityData
{
    public float dirX;
}

[System.Serializable]
public class DoorData : ObjectData
{
    public bool open;
    public bool locked;
    public bool disabled;

    public bool special;
    public bool requireDeadBoss;

    public bool isBlastDoor;
}

[System.Serializable]
public class DialogData : ObjectData
{
    public int dialogNum;

    public DialogBranch currentDialog;
}

/// <summary>
/// Each subtype has its own list because JsonUtility serializes by declared type, so a derived
/// object kept in List&lt;ObjectData&gt; would lose its extra fields.
/// </summary>
[System.Serializable]
public class SaveData
{
    public List<ObjectData> objectData = new List<ObjectData>();
    public List<EntityData> entityData = new List<EntityData>();
    public List<ItemData> itemData = new List<ItemData>();
    public List<EnemyData> enemyData = new List<EnemyData>();
    public List<DoorData> doorData = new List<DoorData>();
    public List<DialogData> dialogData = new List<DialogData>();

    public PlayerData playerData = new PlayerData();
}

/// <summary>
/// Written to Settings.json on quit; these defaults stand when that file does not exist.
/// </summary>
[System.Serializable]
public class SettingData
{
    public float ambientBrightness;
    public float masterVolume = 1;
    public float musicVolume = 1;

    public int pixelLightCount = 20;
    
    public bool vignette = true;
    public bool bloom = true;
    public bool colorGrading = true;
    public bool showAmmoAsClips;
    public bool showScreenBlood = true;
    public bool disableClickToAim = true;
    public bool skipMenuAnim;
    public bool dynamicDifficulty = true;
    public bool debugCommands;
    public bool permanenceDeletion;
    public int healthBar;
    /// <summary>
    /// Index into GameManager.difficulties; the default 1 selects the second entry.
    /// </summary>
    public int difficulty = 1;
}

/// <summary>
/// A preset of tuning values; dynamic difficulty changes only the four multipliers, and the heal
/// amount and flags come from the chosen entry.
/// </summary>
[System.Serializable]
public class Difficulty
{
    public string name = "Difficulty";

    [Header("Enemies")]
    public float enemyDamageMultiplier = 1;
    public float enemyHealthMultiplier = 1;
    public float enemySpeedMultiplier = 1;

    [Header("Player")]
    public float playerSpeedMultiplier = 1;
    public int healthPerHeal = 50;
    public bool discardBullets;
    public bool useHealthCap;
    public bool aimingSlowsPlayer;
}

public class GameManager : MonoBehaviour
{
    public static GameManager control;
    public static GameGuiManager gui;
    public static WaveSpawner endlessSpawner;
    public static MenuManager menuManager;
    public static EnvironmentLoader environmentLoader;

    [Header("Settings")]
    public SettingData settings = new SettingData();

    [Header("References")]
    public Animator mainMenuAnim;
    public PostProcessVolume postProcessing;
    public GameObject player;

    [Header("Other")]
    public UnityEvent onDie;
    public Gun[] guns;
    public Melee[] melees;
    public Difficulty[] difficulties;
    /// <summary>
    /// Working copy made in ChangeSettings; GoToScene overwrites its multipliers, so the
    /// difficulties entries stay untouched.
    /// </summary>
    public Difficulty difficulty;
    int chosenDifficulty = -1; // The entry difficulty was last copied from

    public int enemies;
    public int bosses;

    [Header("In-Game Data")]
    public PlayerData playerData;
    public Vector3 playerPos;
    public bool talkingToNpc;
    public bool endlessMode;

    /// <summary>
    /// Shake strength read by Noise; Update takes 1 off it per second, so 0.5 fades out in half a
    /// second.
    /// </summary>
    [Range(0, 1)]
    public float screenShake;

    [Header("Prefabs")]
    public GameObject[] itemPrefabs;
    public GameObject[] pickupPrefabs;
    public GameObject[] gunPrefabs;
    public GameObject[] meleePrefabs;
    public GameObject[] entityPrefabs;
    public GameObject[] enemyPrefabs;
    public GameObject[] bossPrefabs;
    public GameObject[] destroyablePrefabs;
    public GameObject[] throwablePrefabs;
    public GameObject[] objectPrefabs;
    public GameObject[] endlessModeItemPrefabs;
    public GameObject[] dialogPrefabs;

    [Header("Save Data")]
    public SaveData saveData;
    /// <summary>
    /// Filled by ObjectPos.Start; Save walks this list and drops destroyed entries from it.
    /// </summary>
    public List<ObjectPos> objects;

    [Header("Scene Load Data")]
    public bool loading;

    /// <summary>
    /// Keeps the first instance across scene loads and destroys any later duplicate before it can
    /// reset the player data.
    /// </summary>
    void Awake()
    {
        if (control == null)
        {
            control = this;

            DontDestroyOnLoad(gameObject);
        }
        else if (control != this)
        {
            Destroy(gameObject);
            return;
        }

        ResetPlayerData();
    }

    void Start()
    {
        LoadSettings();

        if (SceneManager.GetActiveScene().name == "MainMenu")
        {
            FindObjectOfType<MainMenuManager>().mainMenuAnim.SetBool("Skip", settings.skipMenuAnim);
        }

        // Registered here so that OnLevelLoad runs on every later scene load.
        SceneManager.sceneLoaded += OnLevelLoad;

        playerData.scene = SceneManager.GetActiveScene().name;
        endlessMode = playerData.scene == "LEVEL ENDLESS";
    }

    void Update()
    {
        if (screenShake > 0)
        {
            screenShake -= 1f * Time.deltaTime;
        }
        else
        {
            // Sets the small negative overshoot left by the last decay step back to zero.
            screenShake = 0;
        }
    }

    public void New()
    {
        ResetPlayerData();

        StartCoroutine(GoToScene("LEVEL TUTORIAL"));
    }

    public void Save(bool json = false)
    {
        // Endless runs are never written to the save file.
        if (endlessMode)
        {
            return;
        }

        //Object data
        saveData = new SaveData();

        // The type checks run in order and the first match wins, so an object that is both an
        // Enemy and an Entity goes only to enemyData; each Save call gets a new instance of the
        // matching data type.
        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i] != null)
            {
                if (objects[i] is Enemy)
                {
                    saveData.enemyData.Add((EnemyData)objects[i].Save(new EnemyData()));
                }
                else if (objects[i] is Entity)
                {
                    saveData.entityData.Add((EntityData)objects[i].Save(new EntityData()));
                }
                else if (objects[i] is Item)
                {
                    saveData.itemData.Add((ItemData)objects[i].Save(new ItemData()));
                }
                else if (objects[i] is DialogGenerator)
                {
                    saveData.dialogData.Add((DialogData)objects[i].Save(new DialogData()));
                }
                else if (objects[i] is Door || objects[i] is BlastDoor)
                {
                    saveData.doorData.Add((DoorData)objects[i].Save(new DoorData()));
                }
                else
                {
                    saveData.objectData.Add(objects[i].Save(new ObjectData()));
                }
            }
            else
            {
                // Destroyed components compare equal to null; the entry is removed and i steps
                // back so that the entry sliding into this slot is still visited.
                objects.Remove(objects[i]);
                i--;
            }
        }

        Debug.Log("Saved Miscellaneous Object Data");

        //Player data
        playerData.scene = SceneManager.GetActiveScene().name;
        playerData.time += Time.time;
        playerData.playerX = player.transform.position.x;
        playerData.playerY = player.transform.position.y;
        playerData.playerZ = player.transform.position.z;

        // This assigns a reference to the same object, not a copy.
        saveData.playerData = playerData;

        Debug.Log("Saved Player Data");

        if (json)
        {
            File.WriteAllText(Application.persistentDataPath + "/Save.ken.json", JsonUtility.ToJson(saveData));
        }
        else
        {
            //Actual code to write save file
            File.WriteAllText(Application.persistentDataPath + "/Save.ken", JsonUtility.ToJson(saveData));
        }

        Debug.Log("Finished Saving Data");
    }

    public void Load(bool json = false)
    {
        // Only the file that matches the json flag is checked; with no save file the game starts
        // fresh through New.
        if ((json && File.Exists(Application.persistentDataPath + "/Save.ken.json")) || (!json && File.Exists(Application.persistentDataPath + "/Save.ken")))
        {
            // Raised before the scene loads so that ObjectPos.Start in the new scene can tell a
            // restore from a fresh start.
            loading = true;

            if (json)
            {
                saveData = JsonUtility.FromJson<SaveData>(File.ReadAllText(Application.persistentDataPath + "/Save.ken.json"));
            }
            else
            {
                //Actual code to load save file
                saveData = JsonUtility.FromJson<SaveData>(File.ReadAllText(Application.persistentDataPath + "/Save.ken"));
            }

            playerData = saveData.playerData;
            playerPos = new Vector3(saveData.playerData.playerX, saveData.playerData.playerY, saveData.playerData.playerZ);

            Debug.Log("Loaded last saved game");

            StartCoroutine(GoToScene(saveData.playerData.scene));
        }
        else
        {
            New();
        }
    }

    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Writes only the player data to TempSave.ken; with updateData false, the scene, time and
    /// position stay as they are and the player transform is not read.
    /// </summary>
    public void SavePlayerData(bool updateData = true)
    {
        if (updateData)
        {
            playerData.scene = SceneManager.GetActiveScene().name;
            playerData.time += Time.time;
            playerData.playerX = player.transform.position.x;
            playerData.playerY = player.transform.position.y;
            playerData.playerZ = player.transform.position.z;
        }

        File.WriteAllText(Application.persistentDataPath + "/TempSave.ken", JsonUtility.ToJson(playerData));

        Debug.Log("Finished Saving Temporary Data");
    }

    /// <summary>
    /// Leaves playerData unchanged when no temp save exists.
    /// </summary>
    public void LoadPlayerData()
    {
        if (!File.Exists(Application.persistentDataPath + "/TempSave.ken"))
        {
            return;
        }

        playerData = JsonUtility.FromJson<PlayerData>(File.ReadAllText(Application.persistentDataPath + "/TempSave.ken"));
    }

    /// <summary>
    /// Starts new progress but keeps time and deaths, so play time and the death count used by
    /// dynamic difficulty survive a reset; it also clears loading and the save snapshot, then
    /// overwrites the temp save.
    /// </summary>
    public void ResetPlayerData()
    {
        saveData = new SaveData();
        loading = false;

        float time = playerData.time;
        int deaths = playerData.deaths;

        playerData = new PlayerData();

        playerData.ammo = new int[guns.Length];
        playerData.ammoInClip = new int[guns.Length];
        playerData.time = time;
        playerData.deaths = deaths;
        playerData.scene = SceneManager.GetActiveScene().name;

        playerPos = new Vector3(0, 0, 0);

        SavePlayerData(false);
    }

    /// <summary>
    /// Restores the player data last written by SavePlayerData, then reloads the current scene.
    /// </summary>
    public void ReloadLevel()
    {
        LoadPlayerData();

        StartCoroutine(GoToScene(SceneManager.GetActiveScene().name));
    }

    /// <summary>
    /// Type 1 counts a win and snapshots player data; type 2 counts a loss. For example, with
    /// dynamic difficulty on, settings.difficulty 1 and three entries, deaths of 2 picks entry 0
    /// and wins of 2 picks entry 2. Deaths take priority when both are above 1, and the result is
    /// never more than one step from the chosen setting.
    /// </summary>
    public IEnumerator GoToScene(string scene, int type = 0) //0 = ., 1 = win, 2 = lose
    {
        //Sort data that should be used for the dynamic difficulty system
        if (type == 1)
        {
            playerData.deaths = 0;
            playerData.wins++;

            SavePlayerData();
        }
        else if (type == 2)
        {
            playerData.deaths++;
            playerData.wins = 0;
        }

        //Setup dynamic difficulty
        if (settings.dynamicDifficulty) 
        {
            int dif = playerData.deaths > 1 && settings.difficulty > 0 ? settings.difficulty - 1 : //If the player dies a few times go down a difficulty
                playerData.wins > 1 && settings.difficulty < difficulties.Length - 1 ? settings.difficulty + 1 : //Otherwise if they win a few times go up
                settings.difficulty;

            // Each call recomputes from settings.difficulty, so the multipliers return to the
            // chosen entry once deaths and wins are both 1 or less.
            difficulty.enemyDamageMultiplier = difficulties[dif].enemyDamageMultiplier;
            difficulty.enemyHealthMultiplier = difficulties[dif].enemyHealthMultiplier;
            difficulty.enemySpeedMultiplier = difficulties[dif].enemySpeedMultiplier;
            difficulty.playerSpeedMultiplier = difficulties[dif].playerSpeedMultiplier;
        }

        //Sort useful data before going to scene
        settings.skipMenuAnim = true;

        // skipMenuAnim was set just before this, so a main menu reached from here skips its intro.
        AsyncOperation loadScene = SceneManager.LoadSceneAsync(scene);

        // Without a GUI manager the coroutine does not wait, and the lines below run in the same
        // frame the load starts.
        if (gui != null)
        {
            while (!loadScene.isDone)
            {
                // Async progress stops at 0.9 until the scene activates, so dividing by 0.9 maps
                // it to 0..1; for example, 0.45 shows as 0.5.
                float progress = Mathf.Clamp01(loadScene.progress / .9f);

                gui.UpdateProgress(progress);

                yield return null;
            }
        }

        // Undoes the slow motion set by Die.
        Time.timeScale = 1;

        playerData.scene = scene;
        endlessMode = scene == "LEVEL ENDLESS";

        Debug.Log("Going to scene: " + scene);

        yield break;
    }

    /// <summary>
    /// Runs after every scene load. It resets the enemy count and restarts player data on the main
    /// menu and endless level. It then reapplies settings, because render settings belong to each
    /// scene.
    /// </summary>
    void OnLevelLoad(Scene scene, LoadSceneMode mode)
    {
        enemies = 0;

        //If main menu
        if (scene.name == "MainMenu")
        {
            FindObjectOfType<MainMenuManager>().mainMenuAnim.SetBool("Skip", settings.skipMenuAnim);

            ResetPlayerData();
        }

        if (scene.name == "LEVEL ENDLESS")
        {
            ResetPlayerData();
        }

        ChangeSettings();
    }

    /// <summary>
    /// Logs an analytics event, fires onDie, then slows time to 0.3. WaitForSeconds uses scaled
    /// time, so the 0.5 second pause lasts about 1.67 real seconds.
    /// </summary>
    public IEnumerator Die()
    {
        Analytics.CustomEvent("Die", new Dictionary<string, object>
        {
            { "Level", playerData.scene }
        });

        onDie.Invoke();

        Time.timeScale = 0.3f;

        yield return new WaitForSeconds(0.5f);

        // Story levels reload the last save, or start a new game if there is none; endless mode
        // restarts the same level and counts it as a loss.
        if (!endlessMode)
        {
            Load();
        }
        else
        {
            StartCoroutine(GoToScene(playerData.scene, 2));
        }

        screenShake = 0;
        talkingToNpc = false;
    }

    public void OnApplicationQuit()
    {
        SaveSettings();
    }

    /// <summary>
    /// Settings are kept in their own file, separate from game saves, and are written only on quit.
    /// </summary>
    void SaveSettings()
    {
        File.WriteAllText(Application.persistentDataPath + "/Settings.json", JsonUtility.ToJson(settings));
    }

    /// <summary>
    /// When the file is missing, the inspector defaults stay and ChangeSettings is skipped here;
    /// OnLevelLoad applies them on the next scene load.
    /// </summary>
    void LoadSettings()
    {
        if (File.Exists(Application.persistentDataPath + "/Settings.json"))
        {
            settings = JsonUtility.FromJson<SettingData>(File.ReadAllText(Application.persistentDataPath + "/Settings.json"));

            ChangeSettings();
        }
    }

    public void ChangeSettings()
    {
        SoundManager.sound.mixer.SetFloat("Music Volume", settings.musicVolume);
        SoundManager.sound.mixer.SetFloat("Master Volume", settings.masterVolume);

        QualitySettings.pixelLightCount = settings.pixelLightCount;

        // One grey value for all three channels; 0 gives black ambient light.
        RenderSettings.ambientLight = new Color(settings.ambientBrightness, settings.ambientBrightness, settings.ambientBrightness);

        Debug.Log("Set ambient brightness to " + settings.ambientBrightness);

        //A copy, so the dynamic difficulty changes it and not the entry; it is kept until another entry is chosen
        if (settings.difficulty != chosenDifficulty)
        {
            chosenDifficulty = settings.difficulty;
            // The JSON round trip produces a separate Difficulty instance; chosenDifficulty starts
            // at -1, so the first call always copies.
            difficulty = JsonUtility.FromJson<Difficulty>(JsonUtility.ToJson(difficulties[settings.difficulty]));
        }

        Vignette vignette;
        postProcessing.profile.TryGetSettings(out vignette);

        vignette.enabled.Override(settings.vignette);

        Bloom bloom;
        postProcessing.profile.TryGetSettings(out bloom);

        bloom.enabled.Override(settings.bloom);

        ColorGrading colorGrading;
        postProcessing.profile.TryGetSettings(out colorGrading);

        colorGrading.enabled.Override(settings.colorGrading);
    }

    /// <summary>
    /// Random.value lies in 0..1, so a chance of 0.25 is true about a quarter of the time; 0 or
    /// less is never true, and anything above 1 is always true.
    /// </summary>
    public static bool Chance(float chance)
    {
        return Random.value < chance;
    }
}
