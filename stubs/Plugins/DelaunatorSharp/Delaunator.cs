// Stands in for DelaunatorSharp's Delaunator, which no registry serves here: a small incremental
// (Bowyer-Watson) Delaunay triangulation of the points in the XY plane, with the members the
// project calls: the constructor with a progress sink, and Triangles.
using System;
using System.Collections.Generic;

namespace DelaunatorSharp
{
    public class Delaunator
    {
        /// <summary>Three indices into the input points per triangle, counter-clockwise.</summary>
        public int[] Triangles { get; private set; }

        private readonly List<int[]> vertex = new List<int[]>();
        private readonly List<int[]> neighbour = new List<int[]>();
        private readonly List<bool> alive = new List<bool>();
        private double[] xs, ys;

        public Delaunator(IPoint[] points, IProgress<int> progress = null)
        {
            int n = points.Length;
            xs = new double[n + 3];
            ys = new double[n + 3];
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                xs[i] = points[i].X;
                ys[i] = points[i].Y;
                minX = Math.Min(minX, xs[i]); maxX = Math.Max(maxX, xs[i]);
                minY = Math.Min(minY, ys[i]); maxY = Math.Max(maxY, ys[i]);
            }
            if (n < 3)
            {
                Triangles = new int[0];
                progress?.Report(100);
                return;
            }

            // a super triangle far outside the points
            double size = Math.Max(maxX - minX, maxY - minY) + 1;
            double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
            xs[n] = cx - 20 * size; ys[n] = cy - 20 * size;
            xs[n + 1] = cx + 20 * size; ys[n + 1] = cy - 20 * size;
            xs[n + 2] = cx; ys[n + 2] = cy + 20 * size;
            AddTriangle(n, n + 1, n + 2, -1, -1, -1);

            // insert in x order so that the walk from the last triangle stays short
            int[] order = new int[n];
            for (int i = 0; i < n; i++) order[i] = i;
            Array.Sort(order, (a, b) => xs[a] != xs[b] ? xs[a].CompareTo(xs[b]) : ys[a].CompareTo(ys[b]));

            var seen = new HashSet<(double, double)>();
            int last = 0;
            int gap = n / 100 + 1;
            for (int k = 0; k < n; k++)
            {
                int p = order[k];
                if (seen.Add((xs[p], ys[p])))
                    last = Insert(p, last);
                if (k % gap == 0)
                    progress?.Report(100 * k / n);
            }

            var result = new List<int>();
            for (int t = 0; t < vertex.Count; t++)
            {
                if (!alive[t]) continue;
                int[] v = vertex[t];
                if (v[0] >= n || v[1] >= n || v[2] >= n) continue;
                result.Add(v[0]); result.Add(v[1]); result.Add(v[2]);
            }
            Triangles = result.ToArray();
            progress?.Report(100);
        }

        private int AddTriangle(int a, int b, int c, int na, int nb, int nc)
        {
            // neighbour[i] is across the edge that starts at vertex i
            vertex.Add(new[] { a, b, c });
            neighbour.Add(new[] { na, nb, nc });
            alive.Add(true);
            return vertex.Count - 1;
        }

        private double Orient(int a, int b, double px, double py)
        {
            return (xs[b] - xs[a]) * (py - ys[a]) - (ys[b] - ys[a]) * (px - xs[a]);
        }

        private bool InCircle(int t, double px, double py)
        {
            int[] v = vertex[t];
            double ax = xs[v[0]] - px, ay = ys[v[0]] - py;
            double bx = xs[v[1]] - px, by = ys[v[1]] - py;
            double cx = xs[v[2]] - px, cy = ys[v[2]] - py;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by)
                       - (bx * bx + by * by) * (ax * cy - cx * ay)
                       + (cx * cx + cy * cy) * (ax * by - bx * ay);
            return det > 0;
        }

        private int Locate(double px, double py, int start)
        {
            int t = start;
            if (!alive[t])
                t = alive.LastIndexOf(true);
            for (int steps = 0; steps < vertex.Count + 3; steps++)
            {
                int[] v = vertex[t];
                int next = -1;
                for (int e = 0; e < 3; e++)
                {
                    if (Orient(v[e], v[(e + 1) % 3], px, py) < 0)
                    {
                        next = neighbour[t][e];
                        break;
                    }
                }
                if (next < 0)
                    return t;
                t = next;
            }
            // the walk did not settle: fall back to a full search
            for (int i = 0; i < vertex.Count; i++)
            {
                if (!alive[i]) continue;
                int[] v = vertex[i];
                if (Orient(v[0], v[1], px, py) >= 0 && Orient(v[1], v[2], px, py) >= 0 && Orient(v[2], v[0], px, py) >= 0)
                    return i;
            }
            return t;
        }

        private int Insert(int p, int start)
        {
            double px = xs[p], py = ys[p];
            int first = Locate(px, py, start);

            // the cavity: triangles whose circumcircle holds the point, grown from the one holding it
            var bad = new HashSet<int> { first };
            var stack = new Stack<int>();
            stack.Push(first);
            while (stack.Count > 0)
            {
                int t = stack.Pop();
                foreach (int nb in neighbour[t])
                {
                    if (nb >= 0 && !bad.Contains(nb) && InCircle(nb, px, py))
                    {
                        bad.Add(nb);
                        stack.Push(nb);
                    }
                }
            }

            // the cavity's boundary edges, each with the triangle outside it
            var boundary = new List<(int a, int b, int outside, int outsideEdge)>();
            foreach (int t in bad)
            {
                for (int e = 0; e < 3; e++)
                {
                    int nb = neighbour[t][e];
                    if (nb >= 0 && bad.Contains(nb)) continue;
                    int a = vertex[t][e], b = vertex[t][(e + 1) % 3];
                    int outsideEdge = nb < 0 ? -1 : Array.IndexOf(vertex[nb], b);
                    boundary.Add((a, b, nb, outsideEdge));
                }
            }
            foreach (int t in bad)
                alive[t] = false;

            // fan new triangles (a, b, p) from the point to each boundary edge
            var startsAt = new Dictionary<int, int>();
            var endsAt = new Dictionary<int, int>();
            int newest = first;
            foreach (var edge in boundary)
            {
                int t = AddTriangle(edge.a, edge.b, p, edge.outside, -1, -1);
                if (edge.outside >= 0)
                    neighbour[edge.outside][edge.outsideEdge] = t;
                startsAt[edge.a] = t;
                endsAt[edge.b] = t;
                newest = t;
            }
            foreach (var edge in boundary)
            {
                int t = startsAt[edge.a];
                // edge b->p borders the triangle that starts at b; edge p->a the one that ends at a
                neighbour[t][1] = startsAt[edge.b];
                neighbour[t][2] = endsAt[edge.a];
            }
            return newest;
        }
    }
}
