/*
 * Controls a door that enemies or the player can open, gated by the disabled, locked, special and
 * requireDeadBoss flags. When the gates pass, Open swaps to the open sprite, drops the door to the
 * background layer and disables its colliders; otherwise it plays a refusal sound. Close reverses
 * that. Save and Load carry the flags through ObjectPos records, and Load reapplies the open look
 * without sound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class Door : ObjectPos {
    AudioSource audioSource;

    public GameObject dark;

    /// <summary>
    /// Index 0 is the closed sprite and index 2 the open one.
    /// </summary>
    public List<Sprite> sprites;

    public bool disabled;
    public bool locked;
    public bool special;
    public bool open;

    public bool requireDeadBoss;

    public UnityEvent onOpen;

    /// <summary>
    /// Index 0 plays on opening and closing, 1 when a lock refuses, and 2 when the door is disabled
    /// or a required boss still lives.
    /// </summary>
    public List<AudioClip> sounds;

    void Awake() {
        audioSource = GetComponent<AudioSource>();
        // dark must be assigned, since it is used here without a null check.
        dark.SetActive(true);
    }

    new public void Start() {
        base.Start();
    }

    public void Open(bool enemy = false) {

        // Outer gate: the door must not be disabled, and when requireDeadBoss is set, GameManager
        // must report no bosses left.
        if ((disabled == false && requireDeadBoss == false) || (disabled == false && requireDeadBoss == true && GameManager.control.bosses <= 0)) {
            // Enemies open only unlocked doors that need no dead boss; an enemy at a locked door
            // falls through to the locked sound.
            if (enemy && !locked && !requireDeadBoss) {

                audioSource.clip = sounds[0];
                audioSource.pitch = Random.Range(0.8f, 1.2f);
                audioSource.Play();

                foreach (Collider2D col in GetComponents<Collider2D>()) {
                    col.enabled = false;
                }
                dark.SetActive(false);
                GetComponent<SpriteRenderer>().sortingLayerName = "Background";
                GetComponent<SpriteRenderer>().sprite = sprites[2];
                open = true;
                onOpen.Invoke();

            } else if (!enemy && (locked == false || (GameManager.control.playerData.keys > 0 && special == false) || (GameManager.control.playerData.specialKeys > 0 && special == true))) {
                // Unlocking spends one key and saves at once, so the door stays unlocked in saved
                // data.
                if (locked == true) {
                    open = true;
                    locked = false;
                    if (special) {
                        GameManager.control.playerData.specialKeys--;
                        GameManager.control.Save(false);
                    } else {
                        GameManager.control.playerData.keys--;
                        GameManager.control.Save(false);
                    }
                }

                audioSource.clip = sounds[0];
                audioSource.pitch = Random.Range(0.8f, 1.2f);
                audioSource.Play();

                foreach (Collider2D col in GetComponents<Collider2D>()) { col.enabled = false; }
                dark.SetActive(false);
                GetComponent<SpriteRenderer>().sortingLayerName = "Background";
                GetComponent<SpriteRenderer>().sprite = sprites[2];
                open = true;
                onOpen.Invoke();
            } else {
                audioSource.clip = sounds[1];
                audioSource.pitch = Random.Range(0.9f, 1.1f);
                audioSource.Play();
            }
        } else {
            audioSource.clip = sounds[2];
            audioSource.pitch = Random.Range(0.9f, 1.1f);
            audioSource.Play();
        }
    }

    public void Close() {
        audioSource.clip = sounds[0];
        audioSource.pitch = Random.Range(0.8f, 1.2f);
        audioSource.Play();

        foreach (Collider2D col in GetComponents<Collider2D>()) { col.enabled = true; }
        dark.SetActive(true);
        GetComponent<SpriteRenderer>().sortingLayerName = "Foreground";
        GetComponent<SpriteRenderer>().sprite = sprites[0];
        open = false;
        // Closing invokes onOpen as well, so its listeners run on both changes.
        onOpen.Invoke();
    }

    public override void Load(ObjectData dataToLoad) {
        DoorData doorData = (DoorData)dataToLoad;
        disabled = doorData.disabled;
        locked = doorData.locked;
        special = doorData.special;
        open = doorData.open;

        if (open) {
            dark.SetActive(false);
            foreach (Collider2D col in GetComponents<Collider2D>()) { col.enabled = false; }
            GetComponent<SpriteRenderer>().sortingLayerName = "Background";
            GetComponent<SpriteRenderer>().sprite = sprites[2];
            onOpen.Invoke();
        }

        base.Load(dataToLoad);
    }

    public override ObjectData Save(ObjectData dataToUse) {

        DoorData doorData = (DoorData)base.Save(dataToUse);

        doorData.index = transform.GetSiblingIndex();

        doorData.disabled = disabled;
        doorData.locked = locked;
        doorData.special = special;
        doorData.open = open;

        return doorData;
    }

}
