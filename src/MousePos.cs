/*
 * Each frame moves the object to the mouse point in world space, one unit in front of the main
 * camera, with the screen coordinates scaled by multiplier first.
 */
using UnityEngine;


public class MousePos : MonoBehaviour
{
    public float multiplier;

    void Start()
    {

    }

    void Update()
    {
        transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x * multiplier, Input.mousePosition.y * multiplier, 1));
    }
}
