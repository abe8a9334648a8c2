/*
 * Finds the outline of a flat triangle mesh and measures it in the x-y plane. The constructor
 * splits each triangle into three directed edges, then drops every pair that runs both ways, which
 * are edges shared by two triangles. It chains the remaining boundary edges so that each one ends
 * where the next begins. GetCenter then computes the area centroid of that chain with shoelace
 * sums, and GetRadius grows a circle around a given point until it meets an outline edge. With
 * debug on, edges and hits are logged and drawn in red for 100 seconds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Briralix;

public class PolygonCalculator
{
    private readonly Mesh _mesh;
    private readonly List<Edge> _edges;
    private readonly bool _debug;
    /// <summary>
    /// Copied once from the mesh; all later math reads x and y from this array through the indices
    /// in _edges.
    /// </summary>
    private readonly Vector3[] _vertices;

    public PolygonCalculator(Mesh mesh, bool debug = false)
    {
        _mesh = mesh;
        _debug = debug;
        _vertices = _mesh.vertices;
        // Order matters: the boundary search needs every triangle edge, and the sort works only on
        // the boundary.
        _edges = GetEdges(_mesh.triangles);
        _edges = FindBoundary(_edges);
        _edges = SortEdges(_edges);

        if (_debug)
        {
            foreach (var item in _edges)
            {
                var a = new Vector3(_vertices[item.v1].x, _vertices[item.v1].y);
                var b = new Vector3(_vertices[item.v2].x, _vertices[item.v2].y);

                Debug.Log($"PolygonCalculator -> \r\n edge = {a}; {b}");
                Debug.DrawLine(a, b, Color.red, 100);
            }
        }
    }

    /// <summary>
    /// Returns the start vertex of each outline edge, in chain order, as 2D points.
    /// </summary>
    public List<Vector2> GetEdges() => _edges.Select(i => _vertices[i.v1].ToVector2()).ToList();

    public Vector2 GetCenter()
    {
        // A gives twice the signed area, so a clockwise chain has a negative area, but the signs
        // cancel in the divisions below. Example: the unit square (0,0),(1,0),(1,1),(0,1)
        // counterclockwise gives A = 2, area 1, Gx = Gy = 3, center (0.5, 0.5). A zero area makes
        // the divisions yield infinity or NaN.
        float area = A(_vertices, _edges, 0) / 2;

        float resultX = Gx(_vertices, _edges, 0) / (6 * area);
        float resultY = Gy(_vertices, _edges, 0) / (6 * area);

        return new Vector2(resultX, resultY);
    }

    /// <summary>
    /// Sums over the edges from index i to the end by recursion, one call per edge, so at least one
    /// edge is needed; each term is (y1 + y2) times the edge's cross product.
    /// </summary>
    private static float Gy(Vector3[] vertices, List<Edge> edges, int i)
    {
        float result = 0;

        if (i < edges.Count - 1)
        {
            result = Gy(vertices, edges, i + 1);
        }

        result += (vertices[edges[i].v1].y + vertices[edges[i].v2].y) * (vertices[edges[i].v1].x * vertices[edges[i].v2].y - vertices[edges[i].v2].x * vertices[edges[i].v1].y);

        return result;
    }

    private static float Gx(Vector3[] vertices, List<Edge> edges, int i)
    {
        float result = 0;

        if (i < edges.Count - 1)
        {
            result = Gx(vertices, edges, i + 1);
        }

        result += (vertices[edges[i].v1].x + vertices[edges[i].v2].x) * (vertices[edges[i].v1].x * vertices[edges[i].v2].y - vertices[edges[i].v2].x * vertices[edges[i].v1].y);

        return result;
    }

    /// <summary>
    /// Sum of x1*y2 - x2*y1 over all edges, the shoelace sum, which equals twice the signed area of
    /// a closed chain.
    /// </summary>
    private static float A(Vector3[] vertices, List<Edge> edges, int i)
    {
        float result = 0;

        if (i < edges.Count - 1)
        {
            result = A(vertices, edges, i + 1);
        }

        result += vertices[edges[i].v1].x * vertices[edges[i].v2].y - vertices[edges[i].v2].x * vertices[edges[i].v1].y;

        return result;
    }

    /// <summary>
    /// Grows r in 0.01 steps from the given start until the circle touches an outline edge, so the
    /// result is only good to about 0.01. If no edge is touched, it stops once r reaches
    /// bounds.size.magnitude.
    /// </summary>
    public float GetRadius(Vector2 center, float r = 0)
    {
        // If the start r is already at or above the bounds diagonal, it is returned unchanged.
        while (r < _mesh.bounds.size.magnitude)
        {
            r += 0.01f;

            if (CheckCircleMesh(_vertices, _edges, center, r))
            {
                break;
            }
        }

        return r;
    }

    private bool CheckCircleMesh(Vector3[] vertices, List<Edge> edges, Vector2 center, float r)
    {
        foreach (var edge in edges)
        {
            if (_debug)
            {
                Debug.Log($"CheckCircleMesh -> a = {new Vector2(vertices[edge.v1].x, vertices[edge.v1].y)}; b =" + $"{new Vector2(vertices[edge.v2].x, vertices[edge.v2].y)}");
            }


            // Shifts the edge so the center sits at the origin, which is the frame CheckCircle
            // works in.
            float x1 = vertices[edge.v1].x - center.x;
            float y1 = vertices[edge.v1].y - center.y;

            float x2 = vertices[edge.v2].x - center.x;
            float y2 = vertices[edge.v2].y - center.y;

            if (CheckCircle(x1, y1, x2, y2, center, r))
            {
                return true;
            }
        }

        return false;
    }

    private bool CheckCircle(float x1, float y1, float x2, float y2, Vector2 center, float r)
    {
        // The line through the two points is a*x + b*y + c = 0; its distance from the origin is
        // |c| / sqrt(a*a + b*b), and (x0, y0) is the foot of the perpendicular from the origin.
        float a = y1 - y2;
        float b = x2 - x1;
        float c = x1 * y2 - x2 * y1;

        float x0 = -a * c / (a * a + b * b);
        float y0 = -b * c / (a * a + b * b);

        // If the line is farther than r from the origin, there is no contact; the 0.001 slack
        // applies to the squared, scaled values.
        if (c * c > r * r * (a * a + b * b) + 0.001f)
        {
            return false;
        }
        else
        {
            // Tangent case, where the only contact point is the foot. Example: the edge (-1,1) to
            // (1,1) with r = 1 gives a = 0, b = 2, c = -2, so c*c = 4 = r*r*4, and the foot (0,1)
            // lies on the edge.
            if (Mathf.Abs(c * c - r * r * (a * a + b * b)) < 0.001f)
            {
                if (CheckPoint(x1, y1, x2, y2, x0, y0))
                {
                    if (_debug)
                    {
                        Debug.Log($"x1 = {x1 + center.x} y1 = {y1 + center.y}");
                        Debug.Log($"x2 = {x2 + center.x} y2 = {y2 + center.y}");
                        Debug.Log($"x0 = {x0 + center.x} y0 = {y0 + center.y}");
                        Debug.Log($"r = {r}");
                    }

                    return true;
                }
            }
            else
            {
                // The two crossing points lie at the foot plus and minus the direction (b, -a),
                // scaled so that the offset length is sqrt(d).
                float d = r * r - c * c / (a * a + b * b);
                float mult = Mathf.Sqrt(d / (a * a + b * b));
                float ax = x0 + b * mult;
                float ay = y0 - a * mult;
                float bx = x0 - b * mult;
                float by = y0 + a * mult;

                if (CheckPoint(x1, y1, x2, y2, ax, ay))
                {
                    if (_debug)
                    {
                        Debug.Log($"x1 = {x1 + center.x} y1 = {y1 + center.y}");
                        Debug.Log($"x2 = {x2 + center.x} y2 = {y2 + center.y}");
                        Debug.Log($"ax = {ax + center.x} ay = {ay + center.y}");
                        Debug.Log($"r = {r}");
                    }

                    return true;
                }

                if (CheckPoint(x1, y1, x2, y2, bx, by))
                {
                    if (_debug)
                    {
                        Debug.Log($"x1 = {x1 + center.x} y1 = {y1 + center.y}");
                        Debug.Log($"x2 = {x2 + center.x} y2 = {y2 + center.y}");
                        Debug.Log($"bx = {bx + center.x} by = {by + center.y}");
                        Debug.Log($"r = {r}");
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The point already lies on the edge's line, so a bounding-box test with 0.0001 slack tells
    /// whether it lies on the segment itself.
    /// </summary>
    private static bool CheckPoint(float x1, float y1, float x2, float y2, float x, float y)
    {
        const float cEpsilon = 0.0001f;
        if (x >= Mathf.Min(x1, x2) - cEpsilon && x <= Mathf.Max(x1, x2) + cEpsilon && y >= Mathf.Min(y1, y2) - cEpsilon && y <= Mathf.Max(y1, y2) + cEpsilon)
        {
            return true;
        }

        return false;
    }

    private static List<Edge> GetEdges(int[] aIndices)
    {
        List<Edge> result = new List<Edge>();

        for (int i = 0; i < aIndices.Length; i += 3)
        {
            int v1 = aIndices[i + 0];
            int v2 = aIndices[i + 1];
            int v3 = aIndices[i + 2];

            // Edges keep the triangle's winding; triangleIndex holds the offset into the index
            // array (0, 3, 6, ...), not the triangle's number.
            result.Add(new Edge(v1, v2, i));
            result.Add(new Edge(v2, v3, i));
            result.Add(new Edge(v3, v1, i));
        }

        return result;
    }

    private static List<Edge> FindBoundary(List<Edge> aEdges)
    {
        var result = new List<Edge>(aEdges);

        for (int i = result.Count - 1; i > 0; i--)
        {
            for (int n = i - 1; n >= 0; n--)
            {
                // An edge shared by two triangles with the same winding appears as (p,q) and
                // (q,p), and both copies are removed.
                if (result[i].v1 == result[n].v2 && result[i].v2 == result[n].v1)
                {
                    // i is removed before n, which is smaller, so n still points at the right
                    // item; the extra i-- makes the scan resume at the nearest item not yet
                    // checked.
                    result.RemoveAt(i);
                    result.RemoveAt(n);
                    i--;
                    break;
                }
            }
        }

        return result;
    }

    private static List<Edge> SortEdges(List<Edge> aEdges)
    {
        var result = new List<Edge>(aEdges);

        // Greedy chaining: for each slot, the edge that starts where the current one ends is
        // swapped into the next slot; the last two slots need no search.
        for (int i = 0; i < result.Count - 2; i++)
        {
            var e = result[i];

            for (int n = i + 1; n < result.Count; n++)
            {
                var f = result[n];

                if (e.v2 == f.v1)
                {
                    if (n == i + 1)
                    {
                        break;
                    }

                    result[n] = result[i + 1];
                    result[i + 1] = f;
                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Directed edge from vertex index v1 to vertex index v2.
    /// </summary>
    public class Edge
    {
        public int v1;
        public int v2;
        public int triangleIndex;

        public Edge() { }

        public Edge(int aV1, int aV2, int aIndex)
        {
            v1 = aV1;
            v2 = aV2;
            triangleIndex = aIndex;
        }
    }
}
