/*
 * Hides objects far from the player and shows them again when the player comes back in range, or
 * destroys them in endless mode or when permanenceDeletion is set.
 */
using UnityEngine;

public class Optimiser : MonoBehaviour
{
    bool disabled;

    public float distance = 20;
    public bool useCameraSize = true;

    void Update()
    {
        // && binds tighter than ||, so either the fixed distance applies or, with useCameraSize,
        // twice the orthographic size plus 2; a size of 5 gives 12.
        if (Vector3.Distance(transform.position, GameManager.control.player.transform.position) > distance && !useCameraSize ||
            (useCameraSize && Vector3.Distance(transform.position, GameManager.control.player.transform.position) > (Camera.main.orthographicSize * 2) + 2))
        {
            if (GameManager.control.endlessMode || GameManager.control.settings.permanenceDeletion)
            {
                Destroy(gameObject);
            }
            else
            {
                // The disabled flag makes the hide and show steps run once per change, not every
                // frame.
                if (!disabled)
                {
                    GetComponent<SpriteRenderer>().enabled = false;
                    // A kinematic body stops reacting to physics while the object is hidden.
                    GetComponent<Rigidbody2D>().isKinematic = true;

                    disabled = true;
                }
            }
        }
        else
        {
            if (disabled)
            {
                GetComponent<SpriteRenderer>().enabled = true;
                GetComponent<Rigidbody2D>().isKinematic = false;

                disabled = false;
            }
        }
    }
}
