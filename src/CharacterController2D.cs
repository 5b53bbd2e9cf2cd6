using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class CharacterController2D : MonoBehaviour
{
    public float speed = 10f; // Walking speed before the difficulty multiplier
    public float aimSpeedMultiplier = 0.5f; // Speed multiplier while aiming, if the difficulty says aiming slows the player
    public bool crawling; // If the player is crawling, read by Player2D

    private Rigidbody2D rb;
    private Player2D player2D;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        player2D = GetComponent<Player2D>();
    }

    private void Update()
    {
        if (Time.timeScale == 0)
        {
            return;
        }
        crawling = Input.GetButton("Crawl"); // Crawl while the button is held

        float x = Input.GetAxis("Horizontal") * speed * GameManager.control.difficulty.playerSpeedMultiplier;
        if (player2D.aiming && GameManager.control.difficulty.aimingSlowsPlayer)
        {
            x *= aimSpeedMultiplier; // Slow down while aiming
        }
        rb.velocity = new Vector2(x, rb.velocity.y);

        if (!crawling && !player2D.aiming && x != 0) // Turn toward where the player walks, Player2D turns when crawling or aiming
        {
            var scale = transform.localScale;
            scale.x = x > 0 ? 1 : -1;
            transform.localScale = scale;
        }
    }
}
