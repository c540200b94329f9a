/*
 * Value type implementing IVoronoiCell that holds a cell's polygon points and an index, named
 * triangleIndex in the constructor.
 */
using System;

namespace DelaunatorSharp
{
    public struct VoronoiCell : IVoronoiCell
    {
        public IPoint[] Points { get; set; }
        public int Index { get; set; }

        public VoronoiCell(int triangleIndex, IPoint[] points) 
        {
            Points = points;
            Index = triangleIndex;
        }
    }
}
