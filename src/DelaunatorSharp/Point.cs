/*
 * Two-dimensional double-precision point implementing IPoint, with a constructor and a
 * comma-joined text form.
 */
using System;
using System.Numerics;

namespace DelaunatorSharp
{
    public struct Point : IPoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        public Point(double x, double y) 
        {
            X = x;
            Y = y;
        }
        override public string ToString()
        {
            // Formats both values using the current culture's number format.
            return String.Format("{0},{1}", X, Y);
        }
    }
}
