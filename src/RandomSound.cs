/*
 * Picks a random clip from soundsToChoose on Start and plays it. Each ChangeSound call multiplies
 * the current pitch and volume by random factors, so repeated calls compound. soundsToChoose needs
 * at least one clip.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomSound : MonoBehaviour {
    // Private Variables
    private AudioSource source;
    // Public Variables
    public AudioClip[] soundsToChoose;

    private void Start () {
        source = GetComponent<AudioSource>();

        ChangeSound();
    }

    public void ChangeSound() {
        source.clip = soundsToChoose[Random.Range(0, soundsToChoose.Length)];
        source.pitch *= Random.Range(1, 1.5f);
        source.volume *= Random.Range(0.5f, 1.5f);
        source.Play();
    }
}
