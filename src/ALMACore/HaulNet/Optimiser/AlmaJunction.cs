/*
 * Holds a location of the network as point, name and location type, with value equality so that
 * junctions compare by content and can serve as dictionary keys.
 */
using ALMACore.HaulNet;

namespace ALMACore.HaulNet.Optimiser
{
    /// <summary>
    /// A named point of the network (a location). Junctions are equal when point, name and type are
    /// equal.
    /// </summary>
    public class AlmaJunction
    {
        public AlmaPoint Point { get; set; }
        public string Name { get; set; }
        public LocationType Type { get; set; }

        public AlmaJunction()
        {
        }

        public AlmaJunction(AlmaPoint point, string name, LocationType type)
        {
            Point = point;
            Name = name;
            Type = type;
        }

        public AlmaJunction Clone()
        {
            return new AlmaJunction(Point, Name, Type);
        }

        public override bool Equals(object obj)
        {
            // The static Equals accepts a null Point on either side and otherwise uses the point's
            // own Equals.
            return obj is AlmaJunction j && Equals(j.Point, Point) && j.Name == Name && j.Type == Type;
        }

        public override int GetHashCode()
        {
            // Type is left out of the hash, so junctions that differ only in type share a hash and
            // still compare unequal. A null name hashes like an empty one.
            return (Point?.GetHashCode() ?? 0) * 31 + (Name ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return Name + " (" + Type + ") " + Point;
        }
    }
}
