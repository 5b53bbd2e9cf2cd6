/*
 * Each frame sets the z rotation to speed degrees per whole second of the current time plus the
 * saved play time.
 */
using UnityEngine;

public class Turn : MonoBehaviour
{
    public float speed = 1.0f;

    // Update is called once per frame
    void Update()
    {
        transform.rotation = Quaternion.Euler(0, 0, Mathf.Round((Time.time + GameManager.control.saveData.playerData.time) * speed / speed) * speed);
    }
}
