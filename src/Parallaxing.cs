/*
 * Moves each layer along x by the camera's x movement times a scale taken from the layer's z. The
 * move is eased toward its target with Lerp.
 */
using UnityEngine;

public class Parallaxing : MonoBehaviour
{
    public Transform[] layers;
    float[] scales;
    public float smoothing = 1;

    Transform cam;
    Vector3 previousCamPos;

    void Awake()
    {
        // Cached in Awake so the camera is ready before Start reads its position.
        cam = Camera.main.transform;
    }

    void Start()
    {
        previousCamPos = cam.position;

        scales = new float[layers.Length];

        for (int i = 0; i < layers.Length; i++)
        {
            // The scale is minus z; a layer at z 0 does not move.
            scales[i] = layers[i].position.z * -1;
        }
    }

    void Update()
    {
        for (int i = 0; i < layers.Length; i++)
        {
            //Multiplying by scale of layer to make it move slower if it is further away
            float parallax = (previousCamPos.x - cam.position.x) * scales[i];

            float newX = layers[i].position.x + parallax;

            Vector3 newPos = new Vector3(newX, layers[i].position.y, layers[i].position.z);

            // Lerp by smoothing times deltaTime covers only part of the gap each frame.
            layers[i].position = Vector3.Lerp(layers[i].position, newPos, smoothing * Time.deltaTime); //Slow down parallax
        }

        // Updated after the loop so every layer uses the same camera movement for this frame.
        previousCamPos = cam.position;
    }
}
