/*
 * Plays random tracks on the second AudioSource of a single persistent object, so that object
 * needs at least two sources. After each clip's length has passed it picks again, and the same
 * track can repeat.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    public static MusicManager music;

    AudioSource audioSource;

    public List<AudioClip> tracks = new List<AudioClip>();

    void Awake()
    {
        if (music == null)
        {
            music = this;

            DontDestroyOnLoad(gameObject);
        }
        else if (music != this)
        {
            Destroy(gameObject);
            return;
        }

        // Index 1 means the second AudioSource on this object.
        audioSource = gameObject.GetComponents<AudioSource>()[1];
    }

    void Start()
    {
        if (tracks.Count > 0)
        {
            ChooseSong();
        }
    }

    void Update()
    {
        
    }

    void ChooseSong()
    {
        audioSource.clip = tracks[Random.Range(0, tracks.Count)];
        audioSource.Play();

        StartCoroutine(Song());
    }

    IEnumerator Song()
    {
        yield return new WaitForSeconds(audioSource.clip.length);

        ChooseSong();
    }
}
