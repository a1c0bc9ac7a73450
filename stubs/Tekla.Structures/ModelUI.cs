// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model.UI): a renderer is not rebuilt, so nothing is drawn.
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model.UI
{
    public class Color
    {
        public Color(double red, double green, double blue)
        {
        }
    }

    public class GraphicsDrawer
    {
        public bool DrawLineSegment(Point start, Point end, Color color)
        {
            return false;
        }

        public bool DrawText(Point location, string text, Color color)
        {
            return false;
        }
    }
}
