/*
 * Component that on Start, in the editor as well as at runtime, builds its MeshFilter's mesh from
 * path pathIndex of its PolygonCollider2D: the path's points become vertices at depth zPosition and
 * Triangulator gives the triangles. The RequireComponent attributes make sure both lookups find a
 * component.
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

        Vector2[] path = polygon.GetPath(pathIndex);
        Vector3[] vertices = new Vector3[path.Length];
        for (int i = 0; i < path.Length; i++)
        {
            vertices[i] = new Vector3(path[i].x, path[i].y, zPosition);
        }

        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.triangles = new Triangulator(path).Triangulate();
        meshFilter.mesh = mesh;
    }
}
