/*
 * Data-only component: a titled note with a multiline body, sprites and an id.
 */
using System.Collections.Generic;
using UnityEngine;

public class Note : MonoBehaviour
{
    public string title;
    [Multiline]public string body;

    public List<Sprite> sprites;

    public int id;
}
