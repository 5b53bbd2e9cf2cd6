/*
 * Runs UnityEvents when a collider enters or leaves this trigger. The filter accepts Player-tagged
 * colliders, or any collider when onlyCollideWithPlayer is false, and skips trigger colliders
 * unless collideWithTriggers is set. Entry waits delay seconds, optionally plays a sound, then
 * invokes onEnter; exit does not wait and invokes onExit.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(CircleCollider2D))]
public class TriggerEvent : MonoBehaviour
{
    [Header("Trigger")]
    public float delay;
    public UnityEvent onEnter;
    public UnityEvent onExit;
    public bool collideWithTriggers;

    // 2D sound
    [Header("Sound")]
    public bool playSoundOnTrigger;
    /// <summary>
    /// Fetched only in Awake; playSoundOnTrigger needs an AudioSource, which RequireComponent does
    /// not add. Volumes and pitches default to 0, which is silent.
    /// </summary>
    AudioSource audio;
    public float enterVolume;
    public float exitVolume;
    public float enterPitch;
    public float exitPitch;

    public bool disableOnExit = true;
    public bool onlyCollideWithPlayer = true;

    private void Awake()
    {
        audio = GetComponent<AudioSource>();
    }

    /// <summary>
    /// Returning IEnumerator makes Unity run this message as a coroutine, so an exit can be handled
    /// before a delayed onEnter fires.
    /// </summary>
    private IEnumerator OnTriggerEnter2D(Collider2D collision)
    {
        if(collision.tag == "Player" || onlyCollideWithPlayer == false)
        {
            // For some reason Unity doesn't have a way to ignore triggers in the inspector?
            if (collideWithTriggers == false && collision.isTrigger)
            {
                yield break;
            }
            yield return new WaitForSeconds(delay);
            Debug.Log(collision.name + " Entered a trigger.");

            if (playSoundOnTrigger)
            {
                audio.volume = enterVolume;
                audio.pitch = enterPitch;
                audio.Play();
            }

            onEnter.Invoke();
        }
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.tag == "Player" || onlyCollideWithPlayer == false)
        {
            // For some reason Unity doesn't have a way to ignore triggers in the inspector?
            if (collideWithTriggers == false && collision.isTrigger)
            {
                return;
            }
            if (playSoundOnTrigger)
            {
                audio.volume = exitVolume;
                audio.pitch = exitPitch;
                audio.Play();
            }
            onExit.Invoke();
            if (disableOnExit)
            {
                // With the default true, this stops further messages so the pair fires once; a
                // pending delayed entry still completes.
                GetComponent<Collider2D>().enabled = false;
            }
        }
    }
}
