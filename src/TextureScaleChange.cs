/*
 * On Start, steps the main texture scale of this renderer's material once every 1/framesPerSecond
 * seconds, multiplying (x, y) by the loop counter, then stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class TextureScaleChange : MonoBehaviour
{
    public float x = 1;
    public float y = 1;
    public float framesPerSecond = 10.0f;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(UpdateTiling());
    }

    IEnumerator UpdateTiling()
    {
        // Example: x 3 and y 2 give the scales (0,0), (3,2) and (6,4). Reading Renderer.material
        // gives this renderer its own material instance.
        for (int i = 0; i < x; i++)
        {
            Vector2 scale = new Vector2(i * x, i * y);
            GetComponent<Renderer>().material.SetTextureScale("_MainTex", scale);
            yield return new WaitForSeconds(1 / framesPerSecond);
        }
    }
}
