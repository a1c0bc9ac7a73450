// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model): only what ElementArea, its host and tests call.
// A part is a slab: a section in the XY plane (the first loop its outline, the others holes) between two Z levels,
// given in the main part's coordinate system; its solid, sections and areas are computed from that.
using System;
using System.Collections;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    public class Model
    {
        private static readonly List<ModelObject> _objects = new List<ModelObject>();
        private static readonly WorkPlaneHandler _workPlaneHandler = new WorkPlaneHandler();

        internal static Identifier Insert(ModelObject modelObject)
        {
            lock (_objects)
            {
                _objects.Add(modelObject);
                // Identifiers here are 1-based positions in one static list shared by every Model
                // instance, and entries are never removed; in Tekla Structures the running
                // application assigns them.
                return new Identifier(_objects.Count);
            }
        }

        public ModelObject SelectModelObject(Identifier identifier)
        {
            lock (_objects)
            {
                if (identifier == null || identifier.ID < 1 || identifier.ID > _objects.Count)
                    return null;
                return _objects[identifier.ID - 1];
            }
        }

        public WorkPlaneHandler GetWorkPlaneHandler()
        {
            return _workPlaneHandler;
        }
    }

    public class TransformationPlane
    {
        public TransformationPlane()
        {
        }

        /// <summary>
        /// The coordinate system is dropped, so setting a plane through the work plane handler
        /// never changes the coordinates this stub returns, unlike Tekla Structures, where geometry
        /// then comes back in that plane's local coordinates.
        /// </summary>
        public TransformationPlane(CoordinateSystem coordinateSystem)
        {
        }
    }

    public class WorkPlaneHandler
    {
        private TransformationPlane _current = new TransformationPlane();

        public TransformationPlane GetCurrentTransformationPlane()
        {
            return _current;
        }

        public bool SetCurrentTransformationPlane(TransformationPlane plane)
        {
            _current = plane;
            return true;
        }
    }

    public abstract class ModelObject
    {
        private readonly Dictionary<string, double> _userProperties = new Dictionary<string, double>();

        public Identifier Identifier { get; private set; }

        public bool Insert()
        {
            Identifier = Model.Insert(this);
            return true;
        }

        public virtual bool GetReportProperty(string name, ref double value)
        {
            return false;
        }

        public bool SetUserProperty(string name, double value)
        {
            _userProperties[name] = value;
            return true;
        }

        public bool GetUserProperty(string name, ref double value)
        {
            double stored;
            if (!_userProperties.TryGetValue(name, out stored))
                return false;
            value = stored;
            return true;
        }
    }

    public class Part : ModelObject
    {
        public readonly List<List<Point>> Loops = new List<List<Point>>();
        public readonly double MinimumZ;
        public readonly double MaximumZ;

        public Part(double minimumZ, double maximumZ)
        {
            MinimumZ = minimumZ;
            MaximumZ = maximumZ;
        }

        public Solid GetSolid()
        {
            return new Solid(this);
        }

        public Solid GetSolid(Solid.SolidCreationTypeEnum type)
        {
            // The creation type is ignored and every call gives the same solid, whereas in Tekla
            // Structures the type chooses which cuts and fittings shape the solid.
            return new Solid(this);
        }

        public CoordinateSystem GetCoordinateSystem()
        {
            return new CoordinateSystem(new Point(0.0, 0.0, (MinimumZ + MaximumZ) / 2.0));
        }

        public override bool GetReportProperty(string name, ref double value)
        {
            if (name != "AREA")
                return false;

            double sectionArea = 0.0, perimeter = 0.0;
            for (int i = 0; i < Loops.Count; i++)
            {
                double twiceArea = 0.0;
                for (int j = 0; j < Loops[i].Count; j++)
                {
                    Point p1 = Loops[i][j];
                    Point p2 = Loops[i][(j + 1) % Loops[i].Count];
                    twiceArea += p1.X * p2.Y - p2.X * p1.Y;
                    perimeter += Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
                }
                sectionArea += (i == 0 ? 0.5 : -0.5) * Math.Abs(twiceArea);
            }
            value = 2.0 * sectionArea + perimeter * (MaximumZ - MinimumZ);
            return true;
        }
    }

    public class Assembly : ModelObject
    {
        private ModelObject _mainPart;
        private readonly ArrayList _secondaries = new ArrayList();
        private readonly ArrayList _subAssemblies = new ArrayList();

        public bool SetMainPart(Part part)
        {
            _mainPart = part;
            return true;
        }

        public bool Add(Part part)
        {
            _secondaries.Add(part);
            return true;
        }

        public bool Add(Assembly assembly)
        {
            _subAssemblies.Add(assembly);
            return true;
        }

        public ModelObject GetMainPart()
        {
            return _mainPart;
        }

        public ArrayList GetSecondaries()
        {
            return _secondaries;
        }

        public ArrayList GetSubAssemblies()
        {
            return _subAssemblies;
        }
    }

    public class Solid
    {
        public enum SolidCreationTypeEnum
        {
            FITTED,
        }

        private readonly Part _part;
        public readonly Point MinimumPoint;
        public readonly Point MaximumPoint;

        internal Solid(Part part)
        {
            _part = part;
            MinimumPoint = new Point(double.MaxValue, double.MaxValue, part.MinimumZ);
            MaximumPoint = new Point(double.MinValue, double.MinValue, part.MaximumZ);
            foreach (Point p in part.Loops[0])
            {
                MinimumPoint.X = Math.Min(MinimumPoint.X, p.X);
                MinimumPoint.Y = Math.Min(MinimumPoint.Y, p.Y);
                MaximumPoint.X = Math.Max(MaximumPoint.X, p.X);
                MaximumPoint.Y = Math.Max(MaximumPoint.Y, p.Y);
            }
        }

        // The section's loops at the Z of a plane parallel to XY, outline first; empty where the plane misses the slab.
        public ArrayList Intersect(Point point1, Point point2, Point point3)
        {
            ArrayList loops = new ArrayList();
            // Only point1.Z is read and point2 and point3 are ignored, whereas Tekla Structures
            // uses all three points to define the cutting plane.
            if (point1.Z < _part.MinimumZ || point1.Z > _part.MaximumZ)
                return loops;

            foreach (List<Point> loop in _part.Loops)
            {
                ArrayList points = new ArrayList();
                foreach (Point p in loop)
                    points.Add(new Point(p.X, p.Y, point1.Z));
                loops.Add(points);
            }
            return loops;
        }

        public IEnumerator IntersectAllFaces(Point point1, Point point2, Point point3)
        {
            ArrayList faces = new ArrayList();
            ArrayList loops = Intersect(point1, point2, point3);
            if (loops.Count > 0)
                faces.Add(loops);
            return faces.GetEnumerator();
        }

        // The points where a segment parallel to Z enters and leaves the slab.
        public ArrayList Intersect(Point point1, Point point2)
        {
            ArrayList points = new ArrayList();
            for (int i = 0; i < _part.Loops.Count; i++)
            {
                if (IsInside(_part.Loops[i], point1) != (i == 0))
                    return points;
            }

            foreach (double z in new double[] { _part.MinimumZ, _part.MaximumZ })
            {
                if (z >= Math.Min(point1.Z, point2.Z) && z <= Math.Max(point1.Z, point2.Z))
                    points.Add(new Point(point1.X, point1.Y, z));
            }
            return points;
        }

        private static bool IsInside(List<Point> loop, Point point)
        {
            bool inside = false;
            for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
            {
                if ((loop[i].Y > point.Y) != (loop[j].Y > point.Y) &&
                    point.X < loop[j].X + (point.Y - loop[j].Y) * (loop[i].X - loop[j].X) / (loop[i].Y - loop[j].Y))
                    inside = !inside;
            }
            return inside;
        }
    }
}
