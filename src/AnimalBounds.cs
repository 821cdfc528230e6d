using System;
using System.Collections.Generic; 
using UnityEngine;

/// <summary>
/// This script allows to define a 3d space in the form of a polygon in the scene.
/// This can be used later on to define random targets for the Animals inside those bounds.
/// </summary>
[ExecuteInEditMode]
public class AnimalBounds : MonoBehaviour
{
    [SerializeField]
    private Transform boundsRoot;
    private bool initialized;
    private Vector3 defaultPosition = Vector3.zero;
    private WeightedTriangle[] weightedTriangles;

    public bool Initialized
    {
        get
        {
            return initialized;
        }
    }

    /// <summary>
    /// Runs in edit mode too. It keeps retrying the build until triangulation yields at least one
    /// triangle.
    /// </summary>
    private void Update()
    {
        if (initialized == false && boundsRoot != null)
        { 
            Initialize(boundsRoot, transform.position); 
            if(weightedTriangles != null && weightedTriangles.Length > 0)
            {
                initialized = true;
            }
        }
    }

    /// <summary>
    /// Uses the <paramref name="boundsRoot"/>'s transform children to define a polygon which is then
    /// triangulated and initialized. 
    /// Position is also set to <paramref name="defaultPosition"/> to avoid lerping to empty space while
    /// the bounds are initializing.
    /// </summary>
    public void Initialize(Transform boundsRoot, Vector3 defaultPosition)
    {
        // Returned by GetRandomPosition whenever no triangle is available.
        this.defaultPosition = defaultPosition;

        List<Vector3> points = new List<Vector3>();
        int childCount = boundsRoot.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = boundsRoot.GetChild(i);
            // The children are taken in order as polygon corners, using their world positions.
            points.Add(child.position);
        }
        // Split into triangles
        Triangulator.Triangle[] tris;
        Triangulator.Triangulate(points.ToArray(), out tris);
        // Convert to structs for clarity and cache total area
        float totalArea = 0f;
        if (tris != null && tris.Length > 0)
        {
            Triangle[] arrTris = new Triangle[tris.Length];
            for (int i = 0; i < tris.Length; i++)
            {
                Vector3 p1 = points[tris[i].p1];
                Vector3 p2 = points[tris[i].p2];
                Vector3 p3 = points[tris[i].p3];

                Triangle newTri = new Triangle(p1, p2, p3);

                totalArea += newTri.Area;

                arrTris[i] = newTri;
            }

            // Create weightedTriangles using the stored triangles
            weightedTriangles = new WeightedTriangle[arrTris.Length];
            for (int i = 0; i < arrTris.Length; i++)
            {
                float area = arrTris[i].Area;
                // Each weight is the triangle's share of the total area, so the weights add up to
                // 1. For example, areas 3 and 1 give weights 0.75 and 0.25.
                weightedTriangles[i] = new WeightedTriangle(arrTris[i],
                                                            area / totalArea);

            }
        }
    }

    public Vector3 GetRandomPosition()
    {
        if (weightedTriangles != null && weightedTriangles.Length > 0)
        {
            // first define which triangle to pick
            Triangle pickedTriangle = null;

            // Walks the cumulative weights. With weights 0.75 and 0.25, a roll of 0.8 skips the
            // first triangle (0.8 - 0.75 = 0.05) and picks the second.
            float random = UnityEngine.Random.Range(0f, 1f);
            for (int i = 0; i < weightedTriangles.Length; i++)
            {
                WeightedTriangle wT = weightedTriangles[i];
                if (random < wT.Weight)
                {
                    pickedTriangle = wT.Triangle;
                    break;
                }
                else
                {
                    random -= wT.Weight;
                }
            }

            // Rounding can leave the roll above the summed weights. In that case no triangle is
            // picked and the default position is returned.
            if (pickedTriangle != null)
            {
                return GetPointInTriangle(pickedTriangle);
            }
        }

        return defaultPosition;
    }

    private Vector3 GetPointInTriangle(Triangle triangle)
    {
        // Define random weights such as new Vector3 will be in the triangle plane
        float w1 = UnityEngine.Random.Range(0f, 1f);
        // The three weights always add up to 1 and are never negative, so the point stays inside
        // the triangle. The samples bunch toward P1, so they aren't spread evenly over the area.
        float v = (1 - w1) * UnityEngine.Random.Range(0f, 1f);
        float w2 = 1 - w1 - v;

        // Generate random position inside triangle
        Vector3 randomPosition = triangle.P1 * w1 +
                                 triangle.P2 * v +
                                 triangle.P3 * w2;

        // Debug Line
        Debug.DrawLine(randomPosition, randomPosition + Vector3.up, Color.blue, 3);

        return randomPosition;
    }


    /// <summary>
    /// Draws a line between each triangle for debugging purposes.
    /// </summary>
    public void TrianglesGizmos()
    {
        // Also Draw the weightedTriangles
        if (weightedTriangles != null)
        {
            for (int i = 0; i < weightedTriangles.Length; i++)
            {
                Color c = Color.Lerp(Color.white, Color.blue, weightedTriangles[i].Weight);
                Triangle t = weightedTriangles[i].Triangle;

                Gizmos.color = c;

                Gizmos.DrawLine(t.P1, t.P2);
                Gizmos.DrawLine(t.P2, t.P3);
                Gizmos.DrawLine(t.P3, t.P1);
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (boundsRoot == null)
        {
            return;
        }

        int childCount = boundsRoot.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = boundsRoot.GetChild(i);

            // Next child
            Transform nextChild = boundsRoot.GetChild((i + 1) % childCount);

            Gizmos.color = Color.white;
            Gizmos.DrawLine(child.position, nextChild.position);

        }

        TrianglesGizmos();
    }

    /// <summary>
    /// Represents a triangle inside the 3d scene caching the area for efficiency.
    /// </summary>
    internal class Triangle
    {
        private Vector3 p1;
        private Vector3 p2; 
        private Vector3 p3;
        private float area;

        public Triangle(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;

            // Area caching
            float a = Vector3.Distance(p1, p2);
            float b = Vector3.Distance(p2, p3);
            float c = Vector3.Distance(p3, p1);

            float s = (a + b + c) * 0.5f;

            // Heron's formula: s is half the perimeter. For sides 3, 4 and 5, s is 6 and the area
            // is sqrt(6*3*2*1) = 6.
            this.area = Mathf.Sqrt(s * (s - a) * (s - b) * (s - c));
        }

        public Vector3 P1
        {
            get
            {
                return p1;
            }
        }

        public Vector3 P2
        {
            get
            {
                return p2;
            }
        }

        public Vector3 P3
        {
            get
            {
                return p3;
            }
        }

        public float Area
        {
            get
            {
                return area;
            }
        }
    }


    /// <summary>
    /// A weighted triangle inside of the 3d scene.
    /// Use it to define the probability of a point to be inside of the triangle
    /// in relation to other triangles.
    /// </summary>
    internal class WeightedTriangle
    {
        private Triangle triangle;
        private float weight;

        public WeightedTriangle(Triangle triangle, float weight)
        {
            this.triangle = triangle;
            this.weight = weight;
        }

        public Triangle Triangle
        {
            get
            {
                return triangle;
            }
        }

        public float Weight
        {
            get
            {
                return weight;
            }
        } 
    }
}
