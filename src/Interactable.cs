/*
 * Data-only component holding an interaction event, sprites and a sound number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Interactable : MonoBehaviour
{
    public UnityEvent onInteract;
    public List<Sprite> sprites;
    public int sound;
}
