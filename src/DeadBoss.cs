/*
 * Runs the death of a boss that stays in the scene after being beaten. Update keeps it facing the
 * player by flipping its x scale. _Die starts the Die coroutine; when the kill counts as murder,
 * it adds a chromatic aberration effect, plays the death sound, animation and dying dialog, and
 * counts the kill. It then fades the sprite and saves the game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

public class DeadBoss : MonoBehaviour {

    DialogGenerator dialog;
    SpriteRenderer sprite;

    public DialogBranch dieDialog;

    Animator anim;

    AudioSource audioSource;

    public AudioClip dieSound;

    void Awake() {
        audioSource = GetComponent<AudioSource>();

        dialog = GetComponent<DialogGenerator>();
        sprite = GetComponent<SpriteRenderer>();

        anim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update() {
        if (GameManager.control.player.transform.position.x > transform.position.x) {
            transform.localScale = new Vector3(1, 1, 1);
        } else {
            transform.localScale = new Vector3(-1, 1, 1);
        }
    }

    /// <summary>
    /// Wrapper so callers such as a bullet hit can start the coroutine without running it
    /// themselves.
    /// </summary>
    public void _Die(bool murder = true) {
        StartCoroutine(Die(murder));
    }

    public IEnumerator Die(bool murder = true) {
        // The collider goes off first, so raycasts from bullets no longer register on it.
        GetComponent<Collider2D>().enabled = false;

        if (murder) {
            Debug.Log("The player is a murderer.");
            ChromaticAberration ca = GameManager.control.postProcessing.profile.AddSettings<ChromaticAberration>();
            ca.intensity.Override(1f);
            audioSource.clip = dieSound;
            audioSource.Play();
            anim.SetTrigger("Die");
            dialog.StopDialog(true);
            dialog.dialogNum = 0;
            dialog.StartDialog(dieDialog);
            GameManager.control.playerData.bossesKilled++;
        }

        transform.GetChild(0).GetComponent<Animator>().SetTrigger("Die");

        yield return new WaitForSeconds(3.5f);

        Debug.Log("Finished wait.");

        Color spriteColor = new Color(1, 1, 1, 1);

        // Alpha drops from 0.5 by 0.025 every 0.1 seconds, about twenty steps or two seconds of
        // fading.
        for (float i = 0.5f; i >= 0; i -= 0.025f) {
            spriteColor = new Color(1, 1, 1, i);
            sprite.color = spriteColor;

            yield return new WaitForSeconds(0.1f);
        }

        Debug.Log("The boss has died.");

        // The effect was only added on murder, so it is only removed then.
        if (murder)
            GameManager.control.postProcessing.profile.RemoveSettings<ChromaticAberration>();

        dialog.StopDialog(true);

        Debug.Log("Started save from dying boss");
        GameManager.control.Save(false);
    }

}
