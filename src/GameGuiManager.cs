/*
 * Drives the in-game HUD and the pause state. Awake registers with GameManager.gui and caches the
 * Animator and the virtual cameras. Start hides the item slot and fades in. Every frame, Update
 * redraws ammo, keys, health and reputation from GameManager.control.playerData, toggles pause on
 * Cancel, and eases Time.timeScale and the sound cutoff toward their paused or unpaused targets.
 * UpdateItem sets the medkit and showAmmo flags that UpdateAmmo reads each frame. The menu methods
 * hand off to MenuManager and GameManager for notes, saving, reloading and scene changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Cinemachine;
using TMPro;
using Menus;

public class GameGuiManager : MonoBehaviour
{
    Animator anim;
    public Image health, health2, damage;
    public Sprite healSprite;
    public List<Sprite> noteSprites, itemSprites;
    public TextMeshProUGUI ammoText, ammoInClipText, keysText, specialKeysText, repText, timerText, levelText;

    //Note UI
    public GameObject note;
    public TextMeshProUGUI noteTitleText, noteBodyText;
    public List<TextMeshProUGUI> answers;

    //ProgressUI
    public Slider progressSlider;
    public Image item, itemBullet, itemClip;
    bool medkit = false, showAmmo = false;

    public Image dark;

    public Transform cameraParent;
    public CinemachineVirtualCamera[] cameras;
    /// <summary>
    /// -1 matches no camera, so the first UpdateCamera call always switches.
    /// </summary>
    public int currentCamera = -1;

    public bool paused = false;
    public GameObject PauseMenu;

    /// <summary>
    /// While paused, currentCutoff eases toward pauseCutoff; otherwise it eases toward cutoff.
    /// Update passes the result to SoundManager each frame.
    /// </summary>
    public int pauseCutoff = 300;
    public int currentCutoff = 22000;
    public int cutoff = 22000;

    private void Awake()
    {
        GameManager.gui = this;
        anim = GetComponent<Animator>();
        // The camera ids used by UpdateCamera are indices into this array, in the order
        // GetComponentsInChildren returns them.
        cameras = cameraParent.GetComponentsInChildren<CinemachineVirtualCamera>();
    }

    void Start()
    {
        UpdateItem(-1);
        anim.SetTrigger("FadeIn");
    }

    public void UpdateCamera(int id)
    {
        // Switching drops every camera to priority 9 and raises the chosen one to 10, so
        // Cinemachine makes it the live camera.
        if (currentCamera == id) return;
        foreach (CinemachineVirtualCamera j in cameras)
        {
            j.Priority = 9;
        }
        cameras[id].Priority = 10;
        currentCamera = id;
    }

    public void UpdateItem(int id)
    {
        // -1 hides the slot. Id 1 swaps in the current gun's own sprite and shows ammo; id 2 is
        // the medkit showing heal ammo; any other id shows only its sprite. itemSprites[id] is
        // read first in every case, so the list must reach that index.
        if (id == -1)
        {
            item.enabled = false;
            return;
        }
        item.enabled = true;
        item.sprite = itemSprites[id];
        if (id == 1)
        {
            item.sprite = GameManager.control.guns[GameManager.control.playerData.gun].itemSprite;
            medkit = false;
            showAmmo = true;
        }
        else if (id == 2)
        {
            medkit = true;
            showAmmo = true;
        }
        else
        {
            medkit = false;
            showAmmo = false;
        }
    }

    void UpdateAmmo()
    {
        if (showAmmo)
        {
            if (medkit)
            {
                ammoInClipText.text = GameManager.control.playerData.healAmmo.ToString();
                ammoText.text = string.Empty;
                itemBullet.enabled = true;
                itemClip.enabled = false;
                itemBullet.sprite = healSprite;
            }
            else
            {
                itemBullet.enabled = true;
                itemClip.enabled = true;
                itemBullet.sprite = GameManager.control.guns[GameManager.control.playerData.gun].ammoSprite;
                // The clip icon shows the bullet sprite when the gun reloads per bullet or ammo is
                // shown as rounds; otherwise it shows the clip sprite.
                itemClip.sprite = GameManager.control.guns[GameManager.control.playerData.gun].reloadPerBullet || !GameManager.control.settings.showAmmoAsClips ? GameManager.control.guns[GameManager.control.playerData.gun].ammoSprite : GameManager.control.guns[GameManager.control.playerData.gun].clipSprite;
                if (GameManager.control.settings.showAmmoAsClips && !GameManager.control.guns[GameManager.control.playerData.gun].reloadPerBullet)
                {
                    // Integer division drops a partial clip. For example, 47 rounds with
                    // ammoPerClip 10 shows 4.
                    ammoText.text = (GameManager.control.playerData.ammo[GameManager.control.playerData.gun] / GameManager.control.guns[GameManager.control.playerData.gun].ammoPerClip).ToString();
                }
                else
                {
                    ammoText.text = (GameManager.control.playerData.ammo[GameManager.control.playerData.gun]).ToString();
                }
                ammoInClipText.text = GameManager.control.playerData.ammoInClip[GameManager.control.playerData.gun].ToString();
            }
        }
        else
        {
            itemBullet.enabled = false;
            itemClip.enabled = false;
            ammoInClipText.text = string.Empty;
            ammoText.text = string.Empty;
        }
    }

    void UpdateKeys()
    {
        keysText.text = GameManager.control.playerData.keys.ToString();
        specialKeysText.text = GameManager.control.playerData.specialKeys.ToString();
    }

    void UpdateHealth()
    {
        // A healthBar setting of 0 shows the first bar, 1 the second, and 2 hides both; any other
        // value leaves both bars as they were.
        if(GameManager.control.settings.healthBar == 0)
        {
            health.gameObject.SetActive(true);
            health2.gameObject.SetActive(false);
            // Health is scaled by 0.01. For example, 75 gives fill 0.75, green 0.75 and red 0.25.
            health.fillAmount = GameManager.control.playerData.health * 0.01f;
            Color c = health.color;
            c.g = GameManager.control.playerData.health * 0.01f;
            c.r = 1 - GameManager.control.playerData.health * 0.01f;
            health.color = c;
        }
        else if (GameManager.control.settings.healthBar == 1)
        {
            health.gameObject.SetActive(false);
            health2.gameObject.SetActive(true);
            health2.fillAmount = GameManager.control.playerData.health * 0.01f;
            Color c = health2.color;
            c.g = GameManager.control.playerData.health * 0.01f;
            c.r = 1 - GameManager.control.playerData.health * 0.01f;
            health2.color = c;
        }
        else if (GameManager.control.settings.healthBar == 2)
        {
            health.gameObject.SetActive(false);
            health2.gameObject.SetActive(false);
        }
        if (GameManager.control.settings.showScreenBlood)
        {
            Color c = Color.white;
            // Blood alpha is 0.75 at 0 health and falls to zero near 56. For example, 30 health
            // gives 0.75 - 0.4 = 0.35.
            c.a = 0.75f - GameManager.control.playerData.health * 0.01333f;
            damage.color = c;
        }
    }

    void UpdateRep()
    {
        repText.text = GameManager.control.playerData.reputation.ToString();
    }

    public void OpenNote(string title, string body, int id)
     {
         // The id chooses the note background, and MenuManager is switched to menu 1 while the
         // note is open.
         note.transform.GetChild(0).GetComponent<Image>().sprite = noteSprites[id];

         noteTitleText.text = title;
         noteBodyText.text = body;
         note.SetActive(true);
         GetComponent<MenuManager>().ChangeMenu(1);
         Debug.Log("Opened Note");
         Time.timeScale = 0;
         Time.timeScale = 1;
         Cursor.lockState = CursorLockMode.None;
     }
     
     public void CloseNote()
     {
         Time.timeScale = 1;
         note.SetActive(false);
         GetComponent<MenuManager>().ChangeMenu(-1);
         Debug.Log("Closed Note");
     }

     public void Pause()
     {
         // Pause only sets the flag; the slowdown of time and sound happens gradually in Update.
         Cursor.lockState = CursorLockMode.None;
         Cursor.visible = true;
         PauseMenu.SetActive(true);
         GetComponent<MenuManager>().ChangeMenu(0);
         Debug.Log("Player has paused the game");
         paused = true;
     }

     public void UnPause()
     {
         Cursor.lockState = CursorLockMode.None;
         paused = false;
         PauseMenu.SetActive(false);
         GetComponent<MenuManager>().ChangeMenu(-1);
         Debug.Log("Player has unpaused the game");
     }

     /// <summary>
     /// The json flag passes straight to GameManager.Save, and the pause menu closes afterwards.
     /// </summary>
     public void Save(bool json)
     {
        Debug.Log("Started save from Pause Menu.");
        GameManager.control.Save(json);
        UnPause();
     }

     public void Reload()
     {
        GameManager.control.ReloadLevel();
        UnPause();
     }

     public void OpenDialogAnswers(List<string> names)
     {
        // Answers are numbered from 1, e.g. "1. Yes". Slots beyond names.Count keep their previous
        // text.
        for (int i = 0; i < names.Count; i++)
        {
            answers[i].text = (i + 1) + ". " + names[i];
        }
     }

     public void CloseDialogAnswers()
     {
        foreach (TextMeshProUGUI t in answers)
        {
            t.text = string.Empty;
        }
     }

     public void GoToScene(string scene)
     {
        anim.SetTrigger("FadeOut");
        // The coroutine runs on GameManager.control rather than on this component, so it does not
        // depend on this object staying active.
        GameManager.control.StartCoroutine(GameManager.control.GoToScene(scene, 1));
     }

    public void UpdateProgress(float progress)
    {
        progressSlider.value = progress;
    }

    public void UpdateTimer(string time, string level)
    {
        timerText.text = time;
        levelText.text = level;
    }

    public void MainMenu()
    {
        // Normal time is restored at once instead of waiting for Update's easing.
        Time.timeScale = 1;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        GameManager.control.StartCoroutine(GameManager.control.GoToScene("MainMenu", 0));
    }
    
    private void Update()
    {
        UpdateAmmo();
        UpdateKeys();
        UpdateHealth();
        UpdateRep();
        // The else branch means one Cancel press toggles the state only once per frame.
        if(!paused && Input.GetButtonDown("Cancel"))
        {
            Pause();
        }
        else
        if (paused && Input.GetButtonDown("Cancel"))
        {
            UnPause();
        }
        // Each frame moves 5% of the remaining distance, so the rate depends on frame rate. For
        // example, time goes 1, 0.95, 0.9025 toward 0, and the cutoff goes from 22000 to 20915 on
        // the first paused frame.
        Time.timeScale = Mathf.Lerp(Time.timeScale, paused ? 0 : 1, 0.05f);
        currentCutoff = (int)Mathf.Lerp(currentCutoff, paused ? pauseCutoff : cutoff, 0.05f);
        SoundManager.sound.UpdateCutoff(currentCutoff);
    }
}
