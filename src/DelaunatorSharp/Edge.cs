/*
 * Value type implementing IEdge that pairs two endpoint points, P and Q, with an integer index.
 */
using System;

namespace DelaunatorSharp
{
    public struct Edge : IEdge
    {
        public IPoint P { get; set; }

        public IPoint Q { get; set; }

        public int Index { get; set; }

        public Edge(int e, IPoint p, IPoint q)
        {
            Index = e;
            P = p;
            Q = q;
        }
    }
}
