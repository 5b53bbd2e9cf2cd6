/*
 * On Start, picks one random factor between min and max and applies it to the Animator float named
 * by parameter and, if there is an AudioSource, to its pitch.
 */
using UnityEngine;

public class SpeedVariator : MonoBehaviour
{
    public float min;
    public float max;
    public string parameter;
    float mult;

    // Start is called before the first frame update
    void Start()
    {
        mult = Random.Range(min, max);
        GetComponent<Animator>().SetFloat(parameter, mult);
        if(GetComponent<AudioSource>() != null)
        {
            GetComponent<AudioSource>().pitch = mult;
        }
    }
}
