/*
 * Splits a simple polygon into triangles by ear clipping and returns vertex indices, three per
 * triangle. Triangulate uses Area to orient a working index list counter-clockwise, then
 * repeatedly asks Snip whether three consecutive remaining vertices form an ear, and Snip tests
 * every other remaining vertex with InsideTriangle. Fewer than three points give an empty array.
 */
using System.Collections.Generic;
using UnityEngine;

class Triangulator
{
    private List<Vector2> mPoints = new List<Vector2>();

    public Triangulator(Vector2[] points)
    {
        mPoints = new List<Vector2>(points);
    }

    public int[] Triangulate()
    {
        List<int> indices = new List<int>();

        int n = mPoints.Count;
        if (n < 3)
            return indices.ToArray();

        int[] V = new int[n];
        // A positive signed area means the points run counter-clockwise, so V keeps their order;
        // otherwise V lists them backwards, so clipping always sees counter-clockwise input.
        if (Area() > 0)
        {
            for (int v = 0; v < n; v++)
                V[v] = v;
        }
        else
        {
            for (int v = 0; v < n; v++)
                V[v] = (n - 1) - v;
        }

        int nv = n;
        // Loop guard: if 2*nv candidates in a row fail, as with self-intersecting or degenerate
        // input, the triangles found so far are returned.
        int count = 2 * nv;
        int m = 0;
        for (int v = nv - 1; nv > 2;)
        {
            if ((count--) <= 0)
                return indices.ToArray();

            int u = v;
            if (nv <= u)
                u = 0;
            v = u + 1;
            if (nv <= v)
                v = 0;
            int w = v + 1;
            if (nv <= w)
                w = 0;

            if (Snip(u, v, w, nv, V))
            {
                int a, b, c, s, t;
                a = V[u];
                b = V[v];
                c = V[w];

                indices.Add(a);
                indices.Add(b);
                indices.Add(c);

                m++;

                // Removes the ear tip v from V by shifting later entries left; v then indexes the
                // following vertex, so the next try starts there.
                for (s = v, t = v + 1; t < nv; s++, t++)
                    V[s] = V[t];
                --nv;

                count = 2 * nv;
            }
        }

        // Reversing turns each triangle (a,b,c) into (c,b,a), so the output is clockwise. Unit
        // square (0,0),(1,0),(1,1),(0,1): ears (3,0,1) then (1,2,3) give [3,2,1,1,0,3].
        indices.Reverse();
        return indices.ToArray();
    }

    private float Area()
    {
        int n = mPoints.Count;

        float A = 0.0f;
        int p = n - 1;
        int q = 0;

        while (q < n)
        {
            Vector2 pval = mPoints[p];
            Vector2 qval = mPoints[q];

            A += pval.x * qval.y - qval.x * pval.y;
            p = q++;
        }

        return (A * 0.5f);
    }

    private bool Snip(int u, int v, int w, int n, int[] V)
    {
        int p;
        Vector2 A = mPoints[V[u]];
        Vector2 B = mPoints[V[v]];
        Vector2 C = mPoints[V[w]];

        // Cross product of AB and AC; below epsilon, the corner at B is reflex or collinear and
        // cannot be an ear.
        if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
            return false;

        for (p = 0; p < n; p++)
        {
            if ((p == u) || (p == v) || (p == w))
                continue;
            Vector2 P = mPoints[V[p]];
            if (InsideTriangle(A, B, C, P))
                return false;
        }

        return true;
    }

    private bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float cCROSSap, bCROSScp, aCROSSbp;

        ax = C.x - B.x; ay = C.y - B.y;
        bx = A.x - C.x; by = A.y - C.y;
        cx = B.x - A.x; cy = B.y - A.y;
        apx = P.x - A.x; apy = P.y - A.y;
        bpx = P.x - B.x; bpy = P.y - B.y;
        cpx = P.x - C.x; cpy = P.y - C.y;

        aCROSSbp = ax * bpy - ay * bpx;
        cCROSSap = cx * apy - cy * apx;
        bCROSScp = bx * cpy - by * cpx;

        // Points on an edge count as inside, so a vertex on the candidate's boundary also blocks
        // the ear.
        return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
    }
}
