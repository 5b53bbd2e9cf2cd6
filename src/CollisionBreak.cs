/*
 * Breaks the object when something strikes it faster than smashThreshold: half a second later it
 * spawns smashPrefab in its place and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CollisionBreak : MonoBehaviour {

    public float smashThreshold;
    public GameObject smashPrefab;

    IEnumerator OnCollisionEnter2D(Collision2D collision) {
        if (collision.relativeVelocity.magnitude > smashThreshold) {
            yield return new WaitForSeconds(0.5f);
            Instantiate(smashPrefab, transform.position, transform.rotation);
            Destroy(gameObject);
        }
    }
}
