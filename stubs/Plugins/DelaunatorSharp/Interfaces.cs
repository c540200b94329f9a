// Stands in for the interfaces of the DelaunatorSharp library, which no registry serves here:
// only the members that the project's structs and callers use.
using System.Collections.Generic;

namespace DelaunatorSharp
{
    public interface IPoint
    {
        double X { get; set; }
        double Y { get; set; }
    }

    public interface IEdge
    {
        IPoint P { get; }
        IPoint Q { get; }
        int Index { get; }
    }

    public interface ITriangle
    {
        IEnumerable<IPoint> Points { get; }
        int Index { get; }
    }

    public interface IVoronoiCell
    {
        IPoint[] Points { get; }
        int Index { get; }
    }
}
