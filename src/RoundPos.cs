/*
 * Snaps the object's position to a grid with a step of amount on each axis after every frame, in
 * edit mode too, then adds offset.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RoundPos : MonoBehaviour
{
    Vector3 pos;
    public Vector3 offset;
    public Vector3 amount = new Vector3(0.1f, 0.1f, 0.1f);

    // Use this for initialization
    void Start()
    {
        Round(transform.position);
    }

    void LateUpdate()
    {
        transform.position = Round(transform.position - offset);
    }

    public Vector3 Round(Vector3 input)
    {
        // Example: amount 0.1 and x 1.234 give 1.234*10 = 12.34, which rounds to 12, and 12/10 =
        // 1.2. Each amount component must be nonzero.
        pos.x = Mathf.Round(input.x * (1 / amount.x)) / (1 / amount.x);
        pos.y = Mathf.Round(input.y * (1 / amount.y)) / (1 / amount.y);
        pos.z = Mathf.Round(input.z * (1 / amount.z)) / (1 / amount.z);
        return pos + offset;
    }
}
