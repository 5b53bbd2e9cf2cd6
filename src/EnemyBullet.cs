using UnityEngine;

public class EnemyBullet : MonoBehaviour
{
    [HideInInspector]
    public Rigidbody2D rb; // Rigidbody for easier code
    public float speed = 100f; // Speed of the bullet
    public int damage = 10; // Damage of the bullet
    public LayerMask layerMask; // Layermask for raycasts
    private Vector3 lastPos; // Last position for easier raycast hits
    private bool dead; // If the bullet has hit something

    private void Awake()
    {
        lastPos = transform.position;
        rb = GetComponent<Rigidbody2D>();
    }

    private void Update() // Same script as for the player gun bullets
    {
        Vector2 direction = GameManager.control.player.transform.position - transform.position;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg; // Point in direction of player

        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, 0, angle), 10f * Time.deltaTime); // Same as player bullets lerp
        rb.AddRelativeForce(new Vector2(speed, 0f) * Time.deltaTime);
        var hit = Physics2D.CircleCast(transform.position, 0.2f, transform.rotation * Vector2.right, 0.1f, layerMask); // Cast a circle in front of the bullet
        if (hit.collider != null)
        {
            if (hit.collider.tag == "Player" && !dead) // If player is hit, deal damage
            {
                Debug.Log("Player");
                hit.collider.GetComponent<Player2D>().Damage(damage);
            }
            Die();
        }
        else // If nothing is hit, then perform a linecast 
        {
            hit = Physics2D.Linecast(lastPos, transform.position, layerMask);
            if (hit.collider != null)
            {
                if (hit.collider.tag == "Player" && !dead) // If player is hit, deal damage
                {
                    Debug.Log("Player");
                    hit.collider.GetComponent<Player2D>().Damage(damage);
                }
                Die();
            }
        }
        Debug.DrawLine(transform.position, transform.position + transform.rotation * Vector2.up * 0.1f); // Draw a lines for the raycasts to visualise
        lastPos = transform.position;
    }

    public void Die()
    {
        dead = true;
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            Transform child = transform.GetChild(i);
            child.parent = null;
            Destroy(child.gameObject, 5); // Destroy child in 5 seconds so particles can finish their life
        }

        Destroy(gameObject); // Destroy bullet immediately
    }
}
