/*
 * Adds a sprite list, a sound index and a heavy flag to ObjectPos. Start checks
 * GameManager.control for null first, so scenes without one skip the load check.
 */
using System.Collections.Generic;
using UnityEngine;

public class Throwable : ObjectPos
{
    public List<Sprite> sprites;
    public int sound;
    public bool heavy;

    void Start()
    {
        // While a save is being loaded, remove objects that were not restored from it.
        if (loaded == false && GameManager.control != null &&GameManager.control.loading == true)
        {
            Destroy(gameObject);
            return;
        }

        base.Start();
    }
}
