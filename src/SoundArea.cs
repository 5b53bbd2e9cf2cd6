/*
 * Holds a clip index and an audio mixer snapshot set in the inspector, with no behaviour of its
 * own.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundArea : MonoBehaviour
{
    public int clipIndex;
    public AudioMixerSnapshot snapshot;
}
