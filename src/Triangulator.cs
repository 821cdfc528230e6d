using UnityEngine;

// A quick and dirty triangulator for polygons given on the XZ plane.
public class Triangulator
{
    /// <summary>
    /// Indices into the input point array, so a triangle refers to the original vertex order
    /// whichever winding the polygon had.
    /// </summary>
    public class Triangle
    {
        public int p1;
        public int p2;
        public int p3;

        public Triangle(int p1, int p2, int p3)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
        }
    }

    /// <summary>
    /// Calculates the triangles for the given set of vertices
    /// </summary>
    public static void Triangulate(Vector3[] points, out Triangle[] output)
    {
        System.Collections.Generic.List<Vector2> v2Points = new System.Collections.Generic.List<Vector2>(points.Length);
        for (int i = 0; i < points.Length; i++)
        {
            v2Points.Add(new Vector2(points[i].x, points[i].z));
        }

        System.Collections.Generic.List<Triangle> tempOutput;
        if (Process(v2Points.ToArray(), out tempOutput))
        {
            output = tempOutput.ToArray();
        }
        else
        {
            output = null;
        }
    }

    private const float EPSILON = 0.000001f;

    /// <summary>
    /// True when P lies inside or on an edge of triangle ABC taken counter-clockwise; all three
    /// edge cross products must be non-negative.
    /// </summary>
    private static bool InsideTriangle(float Ax, float Ay, float Bx, float By, float Cx, float Cy, float Px, float Py)
    {
        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float cCROSSap, bCROSScp, aCROSSbp;

        ax = Cx - Bx; ay = Cy - By;
        bx = Ax - Cx; by = Ay - Cy;
        cx = Bx - Ax; cy = By - Ay;
        apx = Px - Ax; apy = Py - Ay;
        bpx = Px - Bx; bpy = Py - By;
        cpx = Px - Cx; cpy = Py - Cy;

        aCROSSbp = ax * bpy - ay * bpx;
        cCROSSap = cx * apy - cy * apx;
        bCROSScp = bx * cpy - by * cpx;

        return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
    }

    /// <summary>
    /// Signed shoelace area: positive for counter-clockwise, negative for clockwise. The unit
    /// square (0,0),(1,0),(1,1),(0,1) gives 1.
    /// </summary>
    private static float Area(Vector2[] poly)
    {
        int n = poly.Length;
        float A = 0.0f;
        for (int p = n - 1, q = 0; q < n; p = q++)
        {
            A += poly[p].x * poly[q].y - poly[q].x * poly[p].y;
        }
        return (A * 0.5f);
    }


    /// <summary>
    /// Tests whether corner v is a clippable ear: the turn u-v-w must be convex by more than
    /// EPSILON, and no other remaining vertex may lie in the triangle.
    /// </summary>
    private static bool Snip(Vector2[] poly, int u, int v, int w, int n, int[] V)
    {
        int p;
        float Ax, Ay, Bx, By, Cx, Cy, Px, Py;

        Ax = poly[V[u]].x;
        Ay = poly[V[u]].y;
        Bx = poly[V[v]].x;
        By = poly[V[v]].y;
        Cx = poly[V[w]].x;
        Cy = poly[V[w]].y;
        // Rejects reflex and near-collinear corners, so degenerate slivers are never emitted.
        if (EPSILON > (((Bx - Ax) * (Cy - Ay)) - ((By - Ay) * (Cx - Ax)))) return false;
        for (p = 0; p < n; p++)
        {
            if ((p == u) || (p == v) || (p == w)) continue;
            Px = poly[V[p]].x;
            Py = poly[V[p]].y;
            if (InsideTriangle(Ax, Ay, Bx, By, Cx, Cy, Px, Py)) return false;
        }
        return true;
    }

    /// <summary>
    /// Ear clipping over the index list V, which shrinks by one vertex per emitted triangle.
    /// </summary>
    private static bool Process(Vector2[] poly, out System.Collections.Generic.List<Triangle> result)
    {
        /* allocate and initialize list of Indices in polygon */
        result = new System.Collections.Generic.List<Triangle>();

        int n = poly.Length;
        if (n < 3) return false;
        int[] V = new int[n];

        /* we want a counter-clockwise polygon in V */

        if (0.0f < Area(poly))
        {
            for (int v = 0; v < n; v++) V[v] = v;
        }

        else
        {
            // Reversing the order makes a clockwise input counter-clockwise, which Snip's
            // convexity test assumes.
            for (int v = 0; v < n; v++) V[v] = (n - 1) - v;
        }

        int nv = n;

        /*  remove nv-2 Vertices, creating 1 triangle every time */
        int count = 2 * nv;   // error detection

        // Starting at nv - 1 makes the first candidate ear u = nv - 1, v = 0, w = 1.
        int v2 = nv - 1;
        while (nv > 2)
        {
            // if we loop, it is probably a non-simple polygon
            if ((count--) <= 0)
            {
                //** Triangulate: ERROR - probable bad polygon!
                return false;
            }

            /* three consecutive vertices in current polygon, <u,v,w> */

            int u = v2; if (nv <= u) u = 0;     /* previous */
            // Wraps indices around the shrinking polygon.
            v2 = u + 1; if (nv <= v2) v2 = 0;   /* new v    */
            int w = v2 + 1; if (nv <= w) w = 0; /* next     */

            if (Snip(poly, u, v2, w, nv, V))
            {
                int a, b, c, s, t;

                /* true names of the vertices */
                a = V[u]; b = V[v2]; c = V[w];

                /* output Triangle */
                result.Add(new Triangle(a, b, c));

                // Removes v from V by shifting the tail down one slot; u and w become neighbours.
                for (s = v2, t = v2 + 1; t < nv; s++, t++)
                {
                    V[s] = V[t];
                }
                nv--;

                /* reset error detection counter */
                count = 2 * nv;
            }
        }

        // On success result holds exactly n - 2 triangles.
        return true;
    }
}
