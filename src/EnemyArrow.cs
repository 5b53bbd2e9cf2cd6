using UnityEngine;

public class EnemyArrow : MonoBehaviour
{
    public LayerMask enemyMask; // Layermask to check enemy collisions
    private SpriteRenderer sRenderer; // Sprite renderer
    Quaternion lastRot = Quaternion.identity; // Last rotation for easier lerping
    Vector3 lastPos = Vector3.zero; // Last position for easier lerping

    private void Awake()
    {
        sRenderer = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        float screenWidth = Screen.width / Camera.main.targetTexture.width; // Size to multiply player position to see where it would be on screen. This was a pain..
        float screenHeight = Screen.height / Camera.main.targetTexture.height;

        Collider2D col = Physics2D.OverlapCircle(transform.position, 20, enemyMask); // Collider to see if enemy is present
        if (col != null)
        {
            Vector3 aimPos = col.transform.position - transform.position; // Rotate arrow to look at enemy if present
            float AngleRad = Mathf.Atan2(aimPos.y, aimPos.x);
            float AngleDeg = Mathf.Rad2Deg * AngleRad;
            transform.rotation = Quaternion.Slerp(lastRot, Quaternion.Euler(0, 0, AngleDeg), 1 * Time.deltaTime);
            sRenderer.enabled = true;
        }
        else
        {
            sRenderer.enabled = false;
        }

        transform.position = Vector3.Slerp(lastPos, Vector3.Distance(transform.position, GameManager.control.player.transform.position) < 3 ? transform.position : GameManager.control.player.transform.position, 1f * Time.deltaTime); // Lerp position 

        lastPos = transform.position; // Save last position and rotation to use for next frame
        lastRot = transform.rotation;
    }
}
