/*
 * Each physics step, places this RectTransform at multiplier times the target's screen position,
 * or at the last stored pos when follow is off.
 */
using UnityEngine;

public class UIFollowObject : MonoBehaviour
{
    public Transform target;
    public bool follow;
    public Vector3 pos;
    public float multiplier;

    public void FixedUpdate()
    {
        if (follow)
        {
            pos = Camera.main.WorldToScreenPoint(target.position);
        }
        GetComponent<RectTransform>().localPosition = (pos * multiplier);
    }
}
