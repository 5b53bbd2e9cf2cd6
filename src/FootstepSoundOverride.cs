/*
 * Carries one serialized integer id on a GameObject and has no behavior.
 */
using UnityEngine;

public class FootstepSoundOverride : MonoBehaviour
{
    public int id;
}
