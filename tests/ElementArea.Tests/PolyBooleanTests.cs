/*
 * Tests the PolyBoolean library through BooleanFactory on MyRegion operands, through the bare
 * Factory with GridIterator and GridBuilder, and through Polygon and PolygonTriangulator directly.
 * Results are judged by signed shoelace area, where counter-clockwise outlines add and clockwise
 * holes subtract. SquareA with HoleA nets 10000 − 1600 = 8400, SquareB overlaps it from (50,50),
 * and SquareC lies apart at X 200 to 300.
 */
using System.Collections.Generic;
using System.Linq;
using AllaDex.PolyBoolean.c20;
using Xunit;

namespace ElementArea.Tests
{
    public class PolyBooleanTests
    {
        // Loops as X,Y pairs: outlines counter-clockwise, holes clockwise.
        private static readonly int[] SquareA = { 0, 0, 100, 0, 100, 100, 0, 100 };
        private static readonly int[] HoleA = { 30, 30, 30, 70, 70, 70, 70, 30 };
        private static readonly int[] SquareB = { 50, 50, 150, 50, 150, 150, 50, 150 };
        private static readonly int[] SquareC = { 200, 0, 300, 0, 300, 100, 200, 100 };

        // One polygon, built as ElementArea builds its regions.
        private static MyRegion Region(params int[][] loops)
        {
            // AddNewPolygon is called once, so every loop becomes a further contour of that one
            // polygon.
            RegionBuilder builder = new RegionBuilder(null);
            builder.CreateNewRegion();
            builder.AddNewPolygon();
            foreach (int[] loop in loops)
            {
                builder.AddNewContour();
                for (int i = 0; i < loop.Length; i += 2)
                    builder.AddVertex(new MyVertex(loop[i], loop[i + 1]));
            }
            return builder.Region;
        }

        // Signed area: positive for a counter-clockwise loop.
        private static double Area(IList<double[]> loop)
        {
            // Wraps from last vertex to first: SquareA gives 0 + 10000 + 10000 + 0 = 20000, halved
            // to 10000, and HoleA gives −3200, halved to −1600.
            double twiceArea = 0.0;
            for (int i = 0; i < loop.Count; i++)
                twiceArea += loop[i][0] * loop[(i + 1) % loop.Count][1] - loop[(i + 1) % loop.Count][0] * loop[i][1];
            return twiceArea / 2.0;
        }

        private static double Area(params MyVertex[] loop)
        {
            return Area(loop.Select(v => new[] { (double)v.x, (double)v.y }).ToList());
        }

        private static MyRegion Compute(Operation operation, bool triangulate)
        {
            return (MyRegion)new BooleanFactory(Region(SquareA, HoleA), Region(SquareB)).CalculateResult(operation, triangulate);
        }

        /// <summary>
        /// The overlap is 50 × 50 less HoleA's 20 × 20 corner inside it, 2100. OR is 8400 + 10000 −
        /// 2100 = 16300, keeping one hole. XOR is 16300 − 2100, SAB 8400 − 2100, and SBA 10000 −
        /// 2100.
        /// </summary>
        [Theory]
        [InlineData(Operation.AND, 2100.0, 0)]
        [InlineData(Operation.OR, 16300.0, 1)]
        [InlineData(Operation.XOR, 14200.0, 0)]
        [InlineData(Operation.SAB, 6300.0, 0)]
        [InlineData(Operation.SBA, 7900.0, 0)]
        public void OperationsOnOverlappingRegionsWithAHole(Operation operation, double area, int holes)
        {
            MyRegion result = Compute(operation, false);

            List<MyContour> contours = result.Polygons.SelectMany(polygon => polygon).ToList();
            Assert.Equal(area, contours.Sum(contour => Area(contour.ToArray())), 1);
            // Holes are counted two ways that must agree: contours after each polygon's first, and
            // contours of negative area.
            Assert.Equal(holes, result.Polygons.Sum(polygon => polygon.Count - 1));
            Assert.Equal(holes, contours.Count(contour => Area(contour.ToArray()) < 0));
        }

        [Fact]
        public void TrianglesOfAResultWithAHoleCoverExactlyItsArea()
        {
            MyRegion result = Compute(Operation.OR, true);

            // The union's first polygon holds its outline and the hole. Every triangle must be
            // counter-clockwise, and together they must cover the same 16300.
            Assert.Equal(2, result.Polygons[0].Count);
            Assert.All(result.Triangles, t => Assert.True(Area(t.v1, t.v2, t.v3) > 0));
            Assert.Equal(16300.0, result.Triangles.Sum(t => Area(t.v1, t.v2, t.v3)), 1);
        }

        // The caller's part, for Factory itself: regions as polygons of loops of X,Y pairs on the library's grid.
        private class GridIterator : IRegionIterator
        {
            /// <summary>
            /// Each loop is a flat X,Y array, so NextVertex steps _vertex by 2.
            /// </summary>
            private int[][][] _region;
            private int _polygon, _loop, _vertex;

            public void Initialize(object region)
            {
                _region = (int[][][])region;
                _polygon = 0;
            }

            public bool NextPolygon()
            {
                _loop = 0;
                return _polygon++ < _region.Length;
            }

            public bool NextContour()
            {
                _vertex = 0;
                return _loop++ < _region[_polygon - 1].Length;
            }

            public bool NextVertex(out object vertex, out int x, out int y)
            {
                int[] loop = _region[_polygon - 1][_loop - 1];
                bool more = _vertex < loop.Length;
                // Only coordinates are passed on; past the end, x and y are 0 because out
                // parameters must be set.
                vertex = null;
                x = more ? loop[_vertex] : 0;
                y = more ? loop[_vertex + 1] : 0;
                _vertex += 2;
                return more;
            }
        }

        private class GridBuilder : IRegionBuilder
        {
            /// <summary>
            /// Collects every result loop into one list regardless of polygon. CreateNewRegion
            /// returns the builder itself, so the result casts back to GridBuilder, and triangles
            /// are dropped.
            /// </summary>
            public readonly List<List<double[]>> Loops = new List<List<double[]>>();

            public object CreateNewRegion() { return this; }
            public object AddNewPolygon() { return null; }
            public object AddNewContour() { Loops.Add(new List<double[]>()); return null; }
            public object AddVertex(object v, int x, int y) { Loops[Loops.Count - 1].Add(new double[] { x, y }); return null; }
            public void AddTriangle(object polygon, object v1, object v2, object v3) { }
        }

        private static double? Area(int[][] subject, int[][] clip, Operation operation)
        {
            // A null operand or result stays null, so a missing result gives a null area rather
            // than 0.
            GridBuilder result = (GridBuilder)new Factory(new GridIterator(), subject == null ? null : new[] { subject }, clip == null ? null : new[] { clip })
                .CalculateResult(operation, new GridBuilder(), false);
            return result == null ? (double?)null : result.Loops.Sum(loop => Area(loop));
        }

        [Fact]
        public void WithOneOperandMissingSabAndSbaAgreeWithTheTwoOperandResults()
        {
            // SquareC is apart from A, so SAB leaves 8400 and SBA leaves 10000 whether or not the
            // other operand is given. Without the operand to subtract from, the result is null.
            int[][] a = { SquareA, HoleA };
            int[][] c = { SquareC };

            Assert.Equal(8400.0, Area(a, c, Operation.SAB));
            Assert.Equal(8400.0, Area(a, null, Operation.SAB));
            Assert.Null(Area(null, c, Operation.SAB));
            Assert.Equal(10000.0, Area(a, c, Operation.SBA));
            Assert.Equal(10000.0, Area(null, c, Operation.SBA));
            Assert.Null(Area(a, null, Operation.SBA));
        }

        [Fact]
        public void FactoryRejectsInvalidInput()
        {
            int[][][] a = { new[] { SquareA } };

            // In turn: a coordinate one past MaxCoordinatesValue, SquareA listed clockwise, a null
            // iterator, a null builder and an Operation outside the enum.
            Assert.Throws<CoordinateOutOfRangeException>(() => Area(new[] { new[] { 0, 0, Factory.MaxCoordinatesValue + 1, 0, 0, 10 } }, null, Operation.OR));
            Assert.Throws<InvalidArgumentException>(() => Area(new[] { new[] { 0, 0, 0, 100, 100, 100, 100, 0 } }, null, Operation.OR));
            Assert.Throws<InvalidArgumentException>(() => new Factory(null, a, null));
            Assert.Throws<InvalidArgumentException>(() => new Factory(new GridIterator(), a, null).CalculateResult(Operation.OR, null, false));
            Assert.Throws<InvalidArgumentException>(() => new Factory(new GridIterator(), a, null).CalculateResult((Operation)7, new GridBuilder(), false));
        }

        [Fact]
        public void TriangulatingAHugePolygonThrowsHugePolygonException()
        {
            // A base from (0,0) to (80000,0), then 20000 three-vertex teeth walking back from X
            // 80000, making 60002 vertices.
            List<int> comb = new List<int> { 0, 0, 80000, 0 };
            for (int x = 80000; x > 0; x -= 4)
                comb.AddRange(new[] { x, 100, x - 1, 150 + x % 70, x - 2, 100 });

            Assert.Throws<HugePolygonException>(() => new Factory(new GridIterator(), new[] { new[] { comb.ToArray() } }, null).CalculateResult(Operation.OR, new GridBuilder(), true));
        }

        private static Contour Loop(PolygonSource source, int[] loop)
        {
            ContourBuilder contour = new ContourBuilder(source);
            for (int i = 0; i < loop.Length; i += 2)
                contour.AddVertex(source, loop[i], loop[i + 1], null);
            contour.Simplify();
            return contour;
        }

        [Fact]
        public void AnOutlineLinkedIntoAPolygonKeepsItsContours()
        {
            // Two disjoint outlines in one Polygon must still count and enumerate as two contours.
            Polygon polygon = new Polygon();
            polygon.AddContour(Loop(PolygonSource.Subject, SquareA));
            polygon.AddContour(Loop(PolygonSource.Subject, SquareC));

            Assert.Equal(2, polygon.ContourCount());
            Assert.Equal(2, polygon.Cast<Contour>().Count());
        }

        [Fact]
        public void ATriangulatorTriangulatesAgain()
        {
            Polygon polygon = new Polygon();
            polygon.AddContour(Loop(PolygonSource.Both, SquareA));
            polygon.AddContour(Loop(PolygonSource.Both, HoleA));

            using (PolygonTriangulator triangulator = new PolygonTriangulator())
            {
                // A square with a square hole has 8 vertices and 1 hole, so 8 + 2 × 1 − 2 = 8
                // triangles, and the count stays 8 after the second run.
                triangulator.Triangulate(polygon, -1);
                triangulator.Triangulate(polygon, -1);
            }
            Assert.Equal(8, polygon.triangles.Length);
        }
    }
}
