/*
 * Assembles the result of the Boolean operation from a stream of calls into a new MyRegion,
 * converting each integer grid vertex back to decimals with the BooleanFactory's bounds. Calls
 * build on the latest object: CreateNewRegion, then AddNewPolygon, AddNewContour and AddVertex, so
 * a contour goes to the last polygon and a vertex to the last contour.
 */
using System.Collections.Generic;
using AllaDex.PolyBoolean.c20;

namespace ElementArea {
    internal class RegionBuilder : IRegionBuilder {
        private BooleanFactory Factory;

        public MyRegion Region = null;
        MyPolygon Polygon = null;
        MyContour Contour = null;
        public RegionBuilder(BooleanFactory factory) {
            this.Factory = factory;
        }
        public object CreateNewRegion() {
            Region = new MyRegion();
            return Region;
        }
        public object AddNewPolygon() {
            if (Region.Polygons == null) Region.Polygons = new List<MyPolygon>();
            Polygon = new MyPolygon();
            Region.Polygons.Add(Polygon);
            return Polygon;
        }
        public object AddNewContour() {
            Contour = new MyContour();
            Polygon.Add(Contour);
            return Contour;
        }
        public object AddVertex(MyVertex v) {
            Contour.Add(v);
            // Min and Max grow with every vertex; BooleanFactory reads them when this region is an
            // operand.
            if (v.x < Region.Min.x) Region.Min.x = v.x;
            if (v.x > Region.Max.x) Region.Max.x = v.x;
            if (v.y < Region.Min.y) Region.Min.y = v.y;
            if (v.y > Region.Max.y) Region.Max.y = v.y;
            return Contour[Contour.Count - 1];
        }
        object IRegionBuilder.AddVertex(object o, int x, int y) {
            MyVertex v = new MyVertex(Factory.BoundsMin, Factory.BoundsMax, x, y);
            return AddVertex(v);
        }
        void IRegionBuilder.AddTriangle(object polygon, object v1, object v2, object v3) {
            if (Region.Triangles == null) Region.Triangles = new List<MyTriangle>();
            // v1 to v3 are cast to MyVertex, so they must be objects AddVertex returned; all
            // triangles go into one region-wide list.
            MyTriangle triangle = new MyTriangle((MyVertex)v1, (MyVertex)v2, (MyVertex)v3);
            Region.Triangles.Add(triangle);
        }
    }
}
