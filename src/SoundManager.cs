/*
 * Keeps one music player that persists across scene loads and swaps its track with a fade. Awake
 * keeps the first instance in the static sound field and destroys any later copy before it caches
 * an AudioSource. UpdateSound must be run with StartCoroutine; UpdateCutoff writes a mixer
 * parameter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
    // Audio
    public static SoundManager sound;
    private AudioSource audioSource;
    private float volume; // The full volume each fade returns to
    public List<AudioClip> clips = new List<AudioClip>();
    public int soundIndex;
    public AudioMixerSnapshot outsideSnapshot;
    public AudioMixer mixer;

    private void Awake()
    {
        // Enforce that there's only 1 instance of Sound.
        if (sound == null)
        {
            sound = this;
            // Set the object to persistent between scenes.
            DontDestroyOnLoad(gameObject);
        }
        else if (sound != this)
        {
            Destroy(gameObject);
            return;
        }

        audioSource = GetComponent<AudioSource>();
        volume = audioSource.volume;
    }

    public IEnumerator UpdateSound(int index)
    {
        // soundIndex is set before fading, so a repeat of the same index during the fade is ignored.
        if (index != soundIndex)
        {
            soundIndex = index;

            // Example: volume 1 steps through 1.0, 0.9 and on to about 0, eleven steps of 0.05 s;
            // the fade-in climbs back in steps of 0.1 to the full volume. A fade that a newer index
            // replaces stops where it is, and the newer one goes on from there.
            for (float i = audioSource.volume; i > -0.05; i -= 0.1f)
            {
                audioSource.volume = i;
                yield return new WaitForSeconds(0.05f);
                if (soundIndex != index) yield break;
            }

            audioSource.Stop();
            audioSource.clip = clips[index];
            audioSource.Play();

            for (float i = audioSource.volume; i < volume + 0.05; i += 0.1f)
            {
                audioSource.volume = i;
                yield return new WaitForSeconds(0.05f);
                if (soundIndex != index) yield break;
            }
        }
    }

    public void UpdateCutoff(int cutoff)
    {
        // This works only if the mixer exposes a parameter with exactly this name;
        // AudioMixer.SetFloat returns false otherwise.
        mixer.SetFloat("Master Cutoff Freq", cutoff);
    }
}
