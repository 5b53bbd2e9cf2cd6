/*
 * Every frame, in edit mode too, copies the width and/or height of a parent sprite renderer, as
 * chosen by x and y, into this object's sprite size, or into its local scale when useScale is set.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class TiledChild : MonoBehaviour
{
    public SpriteRenderer preferredParent;
    public bool useScale;
    public bool x;
    public bool y;

    void Update()
    {
        Vector2 size = !useScale ? GetComponent<SpriteRenderer>().size : new Vector2(transform.localScale.x, transform.localScale.y);
        if (preferredParent != null)
        {
            if (preferredParent.size.x != size.x && x == true)
            {
                size.x = preferredParent.size.x;
            }
            if (preferredParent.size.y != size.y && y == true)
            {
                size.y = preferredParent.size.y;
            }
        }
        else
        {
            // Without preferredParent, transform.parent must exist and have a SpriteRenderer, or
            // this throws every frame.
            if (transform.parent.GetComponent<SpriteRenderer>().size.x != size.x && x == true)
            {
                size.x = transform.parent.GetComponent<SpriteRenderer>().size.x;
            }
            if (transform.parent.GetComponent<SpriteRenderer>().size.y != size.y && y == true)
            {
                size.y = transform.parent.GetComponent<SpriteRenderer>().size.y;
            }
        }
        if (!useScale)
        {
            GetComponent<SpriteRenderer>().size = size;
        }
        else
        {
            // The Vector2 converts to a Vector3 with z set to 0.
            transform.localScale = size;
        }
    }
}
