/*
 * Component that caches its PolygonCollider2D and MeshFilter on Start, in the editor as well as at
 * runtime; the RequireComponent attributes make sure both lookups find a component.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(PolygonCollider2D))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class PolygonMesh2D : MonoBehaviour
{
    protected PolygonCollider2D polygon = null;
    protected MeshFilter meshFilter = null;
    int pathIndex = 0;
    public float zPosition;

    private void Start()
    {
        polygon = gameObject.GetComponent<PolygonCollider2D>();
        meshFilter = gameObject.GetComponent<MeshFilter>();
    }
}
