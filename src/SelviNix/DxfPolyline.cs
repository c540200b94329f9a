/*
 * Holds one polyline's vertices and adds evenly spaced points between vertices whose squared 2D
 * spacing falls within a set band. Finalise then computes an axis-aligned bounding box and the
 * summed 2D path length. Use the constructor before AddVertex, since it creates the list and seeds
 * the bounds with inverted extremes so that the first vertex sets them.
 */
using System.Collections.Generic;

namespace SelviNix
{
    public struct DxfPolyline
    {
        public string GroupName;
        public string ID;

        private List<Vector3f> _vertices;

        public List<Vector3f> VerticesList
        {
            get
            {
                return _vertices;
            }
        }

        public float Elevation;

        public bool Empty;

        public Vector3f MinXYZ;
        public Vector3f MaxXYZ;

        private int count;
        Vector3f previousVertex;
        public float Distance;

        public void Finalise()
        {
            foreach (Vector3f vertex in VerticesList)
            {
                if (MaxXYZ.X < vertex.X)
                    MaxXYZ.X = vertex.X;

                if (MaxXYZ.Y < vertex.Y)
                    MaxXYZ.Y = vertex.Y;

                if (MaxXYZ.Z < vertex.Z)
                    MaxXYZ.Z = vertex.Z;

                if (MinXYZ.X > vertex.X)
                    MinXYZ.X = vertex.X;

                if (MinXYZ.Y > vertex.Y)
                    MinXYZ.Y = vertex.Y;

                if (MinXYZ.Z > vertex.Z)
                    MinXYZ.Z = vertex.Z;
            }

            Distance = CalculateDistance();
        }

        /// <summary>
        /// Both limits are compared against squared 2D distances, so gaps at or below
        /// MinLengthSquared (400) or at or above MaxLengthSquared get no inserted points.
        /// </summary>
        public static float MaxLengthSquared = 10000000.0f;
        public static float MinLengthSquared = 20.0f * 20.0f;

        public int PartNumber;

        public DxfPolyline(string groupName, string id, int part = 0)
        {
            GroupName = groupName;
            ID = id;
            Elevation = 0;
            Empty = true;
            _vertices = new List<Vector3f>();
            MinXYZ = Vector3f.Max;
            MaxXYZ = Vector3f.Min;
            Distance = 0;
            PartNumber = part;
            count = 0;
            previousVertex = new Vector3f();
        }

        public void AddVertex(Vector3f vertex)
        {
            // Elevation is the Z of the first vertex added, and later vertices leave it unchanged.
            if (Empty)
            {
                Elevation = vertex.Z;
                Empty = false;
            }

            if (count > 0)
            {
                var d2 = Vector2f.LenthSquared(vertex.ToVector2, previousVertex.ToVector2);

                if (d2 > MinLengthSquared && d2 < MaxLengthSquared)
                {
                    // steps is the squared distance divided by 400, and steps - 1 points are
                    // inserted at fractions i/steps. For example, d2 = 1000 gives steps 2 and one
                    // midpoint at s = 0.5, while d2 = 1700 gives steps 4 and points at 0.25, 0.5
                    // and 0.75.
                    int steps = (int)(d2 / MinLengthSquared);

                    for (int i = 1; i < steps; i++)
                    {
                        float s = (float)i / steps;

                        _vertices.Add(previousVertex + (vertex - previousVertex) * s);
                    }

                }
            }

            _vertices.Add(vertex);
            previousVertex = vertex;
            // count tracks AddVertex calls, not list size, so the first call never interpolates.
            count++;
        }

        public float CalculateDistance()
        {
            if (_vertices == null || _vertices.Count == 0)
                return 0;

            float total = 0;

            for (int i = 1; i < _vertices.Count; i++)
            {
                var v1 = _vertices[i - 1];
                var v2 = _vertices[i];

                // Inserted points lie on the straight segment between their neighbours, so they
                // leave this sum unchanged apart from float rounding.
                total += (v1 - v2).Length2D;
            }

            return total;
        }
    }
}
