// Stand-in for Tekla Structures' Open API (Tekla.Structures.Geometry3d): only what ElementArea, its host and tests call.
using System;

namespace Tekla.Structures.Geometry3d
{
    public class Point
    {
        public double X;
        public double Y;
        public double Z;

        public Point()
        {
        }

        public Point(double x, double y, double z = 0.0)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public void Translate(double x, double y, double z)
        {
            X += x;
            Y += y;
            Z += z;
        }
    }

    public class Vector : Point
    {
        public Vector(double x, double y, double z) : base(x, y, z)
        {
        }

        public double Normalize()
        {
            double length = Math.Sqrt(Dot(this));
            if (length > 0.0)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
            return length;
        }

        public Vector Cross(Vector other)
        {
            return new Vector(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);
        }

        public double Dot(Vector other)
        {
            return X * other.X + Y * other.Y + Z * other.Z;
        }
    }

    public class CoordinateSystem
    {
        public Point Origin;

        public CoordinateSystem(Point origin)
        {
            Origin = origin;
        }
    }
}
