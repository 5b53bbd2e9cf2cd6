/*
 * Spawns a bar from healthPrefab at the offset, parents it so it follows the object, and each
 * frame sets its sprite width to healthDisplay times sizeMultiplier; for example, 0.5 × 2 gives a
 * width of 1.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
    public float healthDisplay;

    SpriteRenderer sprite;

    public GameObject healthPrefab;
    GameObject health;

    public float sizeMultiplier = 1f;

    public Vector3 offset = new Vector3(0, 2, 0);

    void Awake()
    {
        health = Instantiate(healthPrefab, transform.position + offset, Quaternion.identity);
        sprite = health.GetComponent<SpriteRenderer>();

        health.transform.SetParent(transform);
    }

    void Update()
    {
        Vector3 scale = sprite.size;
        scale.x = healthDisplay * sizeMultiplier;
        sprite.size = scale;
    }
}
