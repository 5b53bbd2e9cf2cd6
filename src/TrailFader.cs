/*
 * Fades a LineRenderer's alpha with coroutines. Start caches the renderer and its start width, and
 * starts FadeIn if fadeIn is set. FadeIn chains into FadeOut when fadeOut is set, and FadeOut
 * destroys the object when deleteOnFinish is set. Only FadeIn changes the width.
 */
using UnityEngine;

public class TrailFader : MonoBehaviour
{
    public float fadeTime = 1.0f;
    public float smoothing = 0.1f; // How long are we waiting between fade changes?
    public Color startColor = Color.white;
    public Color endColor = Color.white;

    public bool deleteOnFinish, fadeIn, fadeOut, changeSize;
    float size;

    Color lineColor;
    LineRenderer line;

    // Start is called before the first frame update
    void Start()
    {
        line = gameObject.GetComponent<LineRenderer>();
        lineColor = line.endColor;
        size = line.startWidth;

        if (fadeIn)
        {
            StartCoroutine(FadeIn());
        }
    }

    public System.Collections.IEnumerator FadeIn()
    {
        // Steps of smoothing/fadeTime, one every smoothing seconds, take about fadeTime in total;
        // 1 and 0.1 give about eleven steps. Both values must be positive.
        for (float i = 0; i <= 1; i += smoothing / fadeTime)
        {
            lineColor = new Color(1, 1f, 1f, i);
            // Multiplying by (1,1,1,i) scales only the alpha and keeps the RGB of startColor and
            // endColor.
            line.startColor = startColor * lineColor;
            line.endColor = endColor * lineColor;
            if (changeSize)
            {
                line.startWidth = size * i;
                line.endWidth = size * i;
            }
            yield return new WaitForSeconds(smoothing);
        }

        if (fadeOut)
        {
            StartCoroutine(FadeOut());
        }
    }

    public System.Collections.IEnumerator FadeOut()
    {
        for (float i = 1; i >= 0; i -= smoothing / fadeTime)
        {
            lineColor = new Color(1, 1f, 1f, i);
            line.startColor = startColor * lineColor;
            line.endColor = endColor * lineColor;
            yield return new WaitForSeconds(smoothing);
        }

        if (deleteOnFinish)
        {
            Destroy(gameObject);
        }
    }
}
