/*
 * Plays impact and scraping feedback for a physics object when contact speed exceeds threshold. A
 * new contact spawns hitPrefab at every contact point and plays hitSound. An ongoing contact may
 * spawn slidePrefab and plays slideSound. Both share the one required AudioSource.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class CollisionSound : MonoBehaviour {

    public float threshold;

    public AudioClip hitSound;
    public AudioClip slideSound;
    public GameObject hitPrefab;
    public GameObject slidePrefab;

    public float slideChance = 0.5f;

    void OnCollisionStay2D(Collision2D collision) {
        if (collision.relativeVelocity.magnitude > threshold) {

            foreach (ContactPoint2D hit in collision.contacts) {
                // Slide effects appear only against colliders without a Rigidbody2D, each contact
                // rolling slideChance, and are parented to this object so they move with it.
                if (collision.collider.GetComponent<Rigidbody2D>() == null && GameManager.Chance(slideChance) && slidePrefab != null) {
                    Instantiate(slidePrefab, hit.point, Quaternion.LookRotation(Vector3.forward, hit.normal), transform);
                }
            }

            // A clip already playing is not restarted, so continuous contact does not retrigger it
            // every step.
            if (!GetComponent<AudioSource>().isPlaying) {
                GetComponent<AudioSource>().clip = slideSound;
                GetComponent<AudioSource>().pitch = Random.Range(0.7f, 1.2f);
                // Volume grows with contact speed: at speed 3 it lands between 1.0 and 1.2.
                GetComponent<AudioSource>().volume = (Random.Range(0.7f, 0.9f)) + (collision.relativeVelocity.magnitude * 0.1f);
                GetComponent<AudioSource>().Play();
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision) {
        if (collision.relativeVelocity.magnitude > threshold) {

            foreach (ContactPoint2D hit in collision.contacts) {
                if (hitPrefab != null) {
                    Instantiate(hitPrefab, hit.point, Quaternion.LookRotation(Vector3.forward, hit.normal));
                }
            }

            if (!GetComponent<AudioSource>().isPlaying) {
                GetComponent<AudioSource>().clip = hitSound;
                GetComponent<AudioSource>().pitch = Random.Range(0.7f, 1.2f);
                GetComponent<AudioSource>().volume = (Random.Range(0.7f, 0.9f)) + (collision.relativeVelocity.magnitude * 0.1f);
                GetComponent<AudioSource>().Play();
            }
        }
    }

}
