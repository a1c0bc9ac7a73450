/*
 * Parses an operation name and two regions from the command line into lists of Polygon and hands
 * them to the library's Factory. ListIterator lets the library read those lists, and ListBuilder
 * writes the result back into the same shape. The result is printed as loops and, when triangulate
 * is given, triangles, in the X,Y text that Parse reads. Exit code 0 means printed, 1 a library
 * exception, 2 a usage error.
 */
using System;
using System.Collections.Generic;
using AllaDex.PolyBoolean.c20;

namespace PolyBooleanExample
{
    /// <summary>
    /// Shows the AllaDex.PolyBoolean.c20 library to a caller: PolyBoolean OP A B [triangulate].
    /// A region is text: polygons separated by '|', a polygon's loops by ';', vertices by spaces, each vertex X,Y.
    /// </summary>
    public class Program
    {
        private class Polygon
        {
            public readonly List<List<int[]>> Loops = new List<List<int[]>>();
            public readonly List<int[][]> Triangles = new List<int[][]>();
        }

        // The caller's part: walks a region of plain lists for the library...
        private class ListIterator : IRegionIterator
        {
            private List<Polygon> _region;
            /// <summary>
            /// Each Next method post-increments its index, so the current polygon and loop sit at
            /// index minus one. NextPolygon resets the loop index and NextContour the vertex index,
            /// so calls must nest in that order.
            /// </summary>
            private int _polygon, _loop, _vertex;

            public void Initialize(object region)
            {
                _region = (List<Polygon>)region;
                _polygon = 0;
            }

            public bool NextPolygon()
            {
                _loop = 0;
                // With two polygons the calls return true, true, then false.
                return _polygon++ < _region.Count;
            }

            public bool NextContour()
            {
                _vertex = 0;
                return _loop++ < _region[_polygon - 1].Loops.Count;
            }

            public bool NextVertex(out object vertex, out int x, out int y)
            {
                List<int[]> loop = _region[_polygon - 1].Loops[_loop - 1];
                bool more = _vertex < loop.Count;
                // Out parameters must be assigned even on false, so a throwaway zero point fills
                // them after the last vertex.
                int[] point = more ? loop[_vertex++] : new int[2];
                vertex = point;
                x = point[0];
                y = point[1];
                return more;
            }
        }

        // ...and builds the result into one.
        private class ListBuilder : IRegionBuilder
        {
            /// <summary>
            /// Every Add method appends to the last polygon or loop, so calls must come as region,
            /// polygon, contour, then vertices.
            /// </summary>
            private List<Polygon> _region;

            public object CreateNewRegion()
            {
                _region = new List<Polygon>();
                return _region;
            }

            public object AddNewPolygon()
            {
                _region.Add(new Polygon());
                return _region[_region.Count - 1];
            }

            public object AddNewContour()
            {
                List<int[]> loop = new List<int[]>();
                _region[_region.Count - 1].Loops.Add(loop);
                return loop;
            }

            public object AddVertex(object vertex, int x, int y)
            {
                List<List<int[]>> loops = _region[_region.Count - 1].Loops;
                // The incoming vertex object is not kept; the fresh {x, y} array is stored and
                // returned, which matches the int[] casts in AddTriangle.
                int[] point = { x, y };
                loops[loops.Count - 1].Add(point);
                return point;
            }

            public void AddTriangle(object polygon, object v1, object v2, object v3)
            {
                ((Polygon)polygon).Triangles.Add(new int[][] { (int[])v1, (int[])v2, (int[])v3 });
            }
        }

        /// <summary>
        /// For "0,0 10,0 0,10;2,2 2,4 4,2" this gives one Polygon with two loops of three points.
        /// Blank text gives null, which reaches Factory as a missing operand.
        /// </summary>
        private static List<Polygon> Parse(string text)
        {
            if (text.Trim().Length == 0)
                return null;

            List<Polygon> region = new List<Polygon>();
            foreach (string polygonText in text.Split('|'))
            {
                Polygon polygon = new Polygon();
                foreach (string loopText in polygonText.Split(';'))
                {
                    List<int[]> loop = new List<int[]>();
                    // A null separator splits at any whitespace, and RemoveEmptyEntries drops the
                    // pieces between repeated spaces.
                    foreach (string vertex in loopText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                        loop.Add(Array.ConvertAll(vertex.Split(','), int.Parse));
                    polygon.Loops.Add(loop);
                }
                region.Add(polygon);
            }
            return region;
        }

        /// <summary>
        /// Writes {1,2} and {3,4} as "1,2 3,4".
        /// </summary>
        private static string Text(IEnumerable<int[]> points)
        {
            List<string> words = new List<string>();
            foreach (int[] point in points)
                words.Add(point[0] + "," + point[1]);
            return string.Join(" ", words);
        }

        public static int Main(string[] args)
        {
            // Enum.IsDefined with a string matches only an exact member name, so "and" or "1" is
            // rejected and Enum.Parse below cannot fail.
            if (args.Length < 3 || args.Length > 4 || (args.Length == 4 && args[3] != "triangulate") || !Enum.IsDefined(typeof(Operation), args[0]))
            {
                Console.Error.WriteLine("usage: PolyBoolean AND|OR|XOR|SAB|SBA A B [triangulate]");
                return 2;
            }

            try
            {
                Operation operation = (Operation)Enum.Parse(typeof(Operation), args[0]);
                Factory factory = new Factory(new ListIterator(), Parse(args[1]), Parse(args[2]));
                // Past the check above, a fourth argument can only be "triangulate", so the length
                // alone is the flag.
                List<Polygon> result = (List<Polygon>)factory.CalculateResult(operation, new ListBuilder(), args.Length == 4);

                if (result == null)
                    Console.WriteLine("empty");
                else
                {
                    foreach (Polygon polygon in result)
                    {
                        Console.WriteLine("polygon");
                        foreach (List<int[]> loop in polygon.Loops)
                            Console.WriteLine("loop: " + Text(loop));
                        foreach (int[][] triangle in polygon.Triangles)
                            Console.WriteLine("triangle: " + Text(triangle));
                    }
                }
                return 0;
            }
            catch (AllaDex.PolyBoolean.c20.Exception e)
            {
                // The type name tells the library's exception subclasses apart, such as
                // CoordinateOutOfRangeException.
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
                return 1;
            }
        }
    }
}
