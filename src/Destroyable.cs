/*
 * Makes an Entity that can be broken. On death it clears its health bar, turns off its colliders,
 * fires onDestroy, optionally destroys itself, hides its dark overlay and can spawn a replacement
 * prefab. Explode pushes nearby bodies on layerMask.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

[RequireComponent(typeof(HealthBar))]
public class Destroyable : Entity {
    public LayerMask layerMask;

    public GameObject instantiatePrefab;

    public UnityEvent onDestroy;

    public bool destroy = true;

    public GameObject dark;

    public void Start() {
        if (dark != null) {
            dark.SetActive(true);
        }
        base.Start();
    }

    public override void Die() {

        GetComponent<HealthBar>().healthDisplay = 0f;

        foreach (Collider2D col in GetComponents<Collider2D>()) {
            col.enabled = false;
        }

        onDestroy.Invoke();

        // Unity defers the destruction to the end of the frame, so the steps below still run.
        if (destroy) {
            Destroy(gameObject);
        }

        if (dark != null) {
            dark.SetActive(false);
        }

        if (instantiatePrefab != null) {
            Instantiate(instantiatePrefab, transform.position, Quaternion.identity);
        }

    }

    public void Explode() {
        // Every collider within 20 units on layerMask that has a Rigidbody2D receives the force,
        // measured from a point two units left of this object.
        Collider2D[] col = Physics2D.OverlapCircleAll(transform.position, 20, layerMask);
        foreach (Collider2D c in col) {
            if (c.GetComponent<Rigidbody2D>() != null) {
                c.GetComponent<Rigidbody2D>().AddExplosionForce(1000, transform.position + new Vector3(-2f, 0, 0), 50);
                Debug.Log("Added explosion force to " + c.name);
            }
        }
    }

}
