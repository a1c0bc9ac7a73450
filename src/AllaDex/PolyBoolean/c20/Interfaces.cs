/*
 * Callback contracts around the engine: IRegionIterator walks caller input polygon by polygon,
 * contour by contour, vertex by vertex; IRegionBuilder receives results in the same nesting;
 * Operation picks the boolean operation.
 */
#pragma warning disable 1591

namespace AllaDex.PolyBoolean.c20
{
    public interface IRegionBuilder
    {
        object CreateNewRegion();
        object AddNewPolygon();
        object AddNewContour();
        object AddVertex(object v, int x, int y);
        void AddTriangle(object polygon, object v1, object v2, object v3);
    }

    public interface IRegionIterator
    {
        void Initialize(object region);
        bool NextPolygon();
        bool NextContour();
        bool NextVertex(out object vertex, out int x, out int y);
    }

    public enum Operation : int
    {
        AND = 0,
        OR = 1,
        XOR = 2,
        SAB = 3,
        SBA = 4,
    }
}

#pragma warning restore 1591
