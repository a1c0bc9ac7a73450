/*
 * Runs a polygon Boolean operation on two MyRegion operands through the external Factory. The
 * constructor builds one bounding box around both regions and prunes wrongly oriented contours
 * against it. It then gives Factory a RegionIterator that feeds vertices as integer grid
 * coordinates scaled to that box. CalculateResult gives Factory a fresh RegionBuilder, which maps
 * the integer output back to decimals with the same box, so BoundsMin and BoundsMax must stay
 * unchanged between the two steps.
 */
using System;
using AllaDex.PolyBoolean.c20;

namespace ElementArea {
    class BooleanFactory {

        Factory RealFactory;
        public readonly MyVertex BoundsMin;
        public readonly MyVertex BoundsMax;

        // конструктор для указанных областей
        public BooleanFactory(MyRegion a, MyRegion b) {
            // Bounds start inverted, at the opposite grid limits, so the first comparisons in
            // AdjustBoundsByRegion overwrite them.
            BoundsMin = new MyVertex(MyVertex.XYmax, MyVertex.XYmax);
            BoundsMax = new MyVertex(MyVertex.XYmin, MyVertex.XYmin);
            AdjustBoundsByRegion(a);
            AdjustBoundsByRegion(b);

            // Check runs only after both regions are measured, because orientation is judged on
            // grid coordinates scaled to the shared box; it removes misoriented polygons and holes
            // from the region in place.
            if (!a.Check(BoundsMin, BoundsMax)) throw new System.Exception("RegionA is invalid!");
            if (!b.Check(BoundsMin, BoundsMax)) throw new System.Exception("RegionB is invalid!");

            RegionIterator iterator = new RegionIterator(this);
            RealFactory = new Factory(iterator, a, b);
        }

        // расширяет размеры области, чтобы она соответствовала областям a и b
        private void AdjustBoundsByRegion(MyRegion region) {
            // Each of the region's two corners is tested against both bounds, so the box encloses
            // all four corners; e.g. a with Min(0,0) Max(10,5) and b with Min(-2,3) Max(4,8) give
            // BoundsMin(-2,0) and BoundsMax(10,8).
            if (region.Min.x < BoundsMin.x) BoundsMin.x = region.Min.x;
            if (region.Min.x > BoundsMax.x) BoundsMax.x = region.Min.x;
            if (region.Min.y < BoundsMin.y) BoundsMin.y = region.Min.y;
            if (region.Min.y > BoundsMax.y) BoundsMax.y = region.Min.y;

            if (region.Max.x < BoundsMin.x) BoundsMin.x = region.Max.x;
            if (region.Max.x > BoundsMax.x) BoundsMax.x = region.Max.x;
            if (region.Max.y < BoundsMin.y) BoundsMin.y = region.Max.y;
            if (region.Max.y > BoundsMax.y) BoundsMax.y = region.Max.y;
        }

        public object CalculateResult(Operation operation, bool triangulateResultRegion) {
            RegionBuilder builder = new RegionBuilder(this);
            return RealFactory.CalculateResult(operation, builder, triangulateResultRegion);
        }

        class RegionIterator : IRegionIterator {

            private BooleanFactory Factory;

            MyRegion Region;
            MyPolygon Polygon;
            MyContour Contour;

            /// <summary>
            /// Cursor state: NextPolygon resets contour and vertex and NextContour resets vertex,
            /// so calls must go Initialize, NextPolygon, NextContour, then NextVertex.
            /// </summary>
            int polygon, contour, vertex;

            public RegionIterator(BooleanFactory factory) {
                this.Factory = factory;
            }

            void IRegionIterator.Initialize(object region) {
                this.Region = (MyRegion)region;
                polygon = contour = vertex = 0;
            }
            bool IRegionIterator.NextPolygon() {
                contour = vertex = 0;
                if (polygon >= Region.Polygons.Count) return false;
                Polygon = Region.Polygons[polygon++];
                return true;
            }
            bool IRegionIterator.NextContour() {
                vertex = 0;
                if (contour >= Polygon.Count) return false;
                Contour = Polygon[contour++];
                return true;
            }

            bool IRegionIterator.NextVertex(out object o, out int x, out int y) {
                if (vertex >= Contour.Count) {
                    o = null;
                    x = y = 0;
                    return false;
                }

                MyVertex v = Contour[vertex++];
                o = v;
                // o carries the MyVertex itself alongside its grid coordinates.
                v.ScaleToGrid(Factory.BoundsMin, Factory.BoundsMax, out x, out y);

                return true;
            }
        }
    }
}
