/*
 * Defines the decimal geometry model: vertices, contours of vertices, polygons of contours, and
 * regions of polygons with a bounding box and an optional triangle list. MyVertex converts in both
 * directions between decimals and the integer grid from XYmin to XYmax over a given box. MyRegion
 * checks contour orientation with a signed-area sum, treating the first contour of each polygon as
 * the outer boundary and the rest as holes.
 */
using System;
using System.Collections.Generic;
using AllaDex.PolyBoolean.c20;

namespace ElementArea {
    internal class MyVertex {
        public const int XYmin = Factory.MinCoordinatesValue;
        public const int XYmax = Factory.MaxCoordinatesValue;
        const int Range = +(XYmax - XYmin);

        public decimal x;
        public decimal y;
        /// <summary>
        /// Grid coordinates this vertex was built from; int.MinValue when it was built from
        /// decimals.
        /// </summary>
        public int ox;
        public int oy;

        // конструктор для обычных координат
        public MyVertex(decimal x, decimal y) {
            this.x = x;
            this.y = y;
            this.ox = int.MinValue;
            this.oy = int.MinValue;
        }

        // конструктор для координат в виде "сетки"
        public MyVertex(MyVertex BoundsMin, MyVertex BoundsMax, int X, int Y) {
            ox = X;
            oy = Y;
            // Linear map: X = XYmin gives BoundsMin.x, X = XYmax gives BoundsMax.x, and the grid
            // midpoint gives the box midpoint.
            x = BoundsMin.x + ((decimal)(X - XYmin) * (BoundsMax.x - BoundsMin.x) / (decimal)Range);
            y = BoundsMin.y + ((decimal)(Y - XYmin) * (BoundsMax.y - BoundsMin.y) / (decimal)Range);
        }

        // перевод координат в виде "сетки"
        public void ScaleToGrid(MyVertex BoundsMin, MyVertex BoundsMax, out int X, out int Y) {
            // Inverse of the grid constructor, rounded with Math.Round's default to-even rule on
            // ties; a box with zero width or height makes this decimal division throw
            // DivideByZeroException.
            decimal temp = (x - BoundsMin.x) / (BoundsMax.x - BoundsMin.x) * Range;
            X = XYmin + (int)Math.Round(temp);
            temp = (y - BoundsMin.y) / (BoundsMax.y - BoundsMin.y) * Range;
            Y = XYmin + (int)Math.Round(temp);
        }

    }

    internal class MyContour : List<MyVertex> {
        public MyContour() { }
    }

    internal class MyPolygon : List<MyContour> {
        public MyPolygon() { }
    }

    class MyTriangle {
        public MyVertex v1;
        public MyVertex v2;
        public MyVertex v3;

        public MyTriangle(MyVertex v1, MyVertex v2, MyVertex v3) {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
        }
    }

    internal class MyRegion {
        public MyVertex Min;
        public MyVertex Max;
        public List<MyPolygon> Polygons;
        public List<MyTriangle> Triangles;

        public MyRegion() {
            Polygons = null;
            Triangles = null;
            // Min and Max start at opposite extremes so the first vertex added by RegionBuilder
            // replaces both.
            Min = new MyVertex(decimal.MaxValue, decimal.MaxValue);
            Max = new MyVertex(decimal.MinValue, decimal.MinValue);
        }

        // проверяет противоположность контура отверстию
        // (сумма площадей Грина для контура должна быть положительной для внешнего и отрицательной для внутреннего контура)
        private bool IsContourOuter(MyContour contour) {
            decimal sum = 0;

            // Starting from the last vertex closes the contour; the terms (x1 - x2)(y1 + y2) sum
            // to twice the signed area. For the square (0,0),(1,0),(1,1),(0,1) the only nonzero
            // term is edge (1,1)->(0,1): 1*2 = 2, so counterclockwise order with y up counts as
            // outer. An empty contour throws on index Count - 1.
            MyVertex v = contour[contour.Count - 1];
            decimal x = v.x;
            decimal y = v.y;

            foreach (MyVertex v2 in contour) {
                sum += (x - v2.x) * (y + v2.y);

                x = v2.x;
                y = v2.y;
            }

            if (sum == 0) throw new System.Exception("Degenerate contour!!!");
            return (sum > 0);
        }

        // проверяет противоположность контура отверстию
        // (сумма площадей Грина со сторонами в виде "сетки" для контура должна быть положительной для внешнего и отрицательной для внутреннего контура)
        private bool IsContourOuter(MyVertex BoundsMin, MyVertex BoundsMax, MyContour contour) {
            // Same sum on grid coordinates, so orientation is judged after rounding; a contour
            // whose grid area is zero throws.
            decimal sum = 0;

            MyVertex v = contour[contour.Count - 1];
            int x, y;
            v.ScaleToGrid(BoundsMin, BoundsMax, out x, out y);

            int x2, y2;
            foreach (MyVertex v1 in contour) {
                v1.ScaleToGrid(BoundsMin, BoundsMax, out x2, out y2);
                sum += (x - x2) * (decimal)(y + y2);

                x = x2;
                y = y2;
            }

            if (sum == 0) throw new System.Exception("Degenerate contour!!!");
            return (sum > 0);
        }

        // проверяет правильность контуров
        public bool Check() {
            for (int p = 0; p < Polygons.Count; p++) {
                MyPolygon polygon = Polygons[p];

                for (int c = 0; c < polygon.Count; c++) {
                    MyContour contour = polygon[c];
                    // Returns false at the first contour whose orientation disagrees with its
                    // position; Polygons must be non-null.
                    if (IsContourOuter(contour) != (c == 0)) return false;
                } // for
            } // for

            return true;
        }

        // проверяет правильность контуров, устраняет вырожденные контуры и перворядные вырожденные отверстия
        public bool Check(MyVertex BoundsMin, MyVertex BoundsMax) {
            for (int p = 0; p < Polygons.Count; p++) {
                MyPolygon polygon = Polygons[p];

                for (int c = 0; c < polygon.Count; c++) {
                    MyContour contour = polygon[c];

                    // Mismatches are removed, not reported: a misoriented first contour drops its
                    // whole polygon and p-- revisits the index the next polygon shifted into; a
                    // misoriented hole is removed and c-- does the same for contours.
                    if (IsContourOuter(BoundsMin, BoundsMax, contour) != (c == 0)) {
                        if (c == 0) {
                            Polygons.RemoveAt(p);
                            p--;
                            break;
                        } else {
                            polygon.RemoveAt(c);
                            c--;
                        }
                    }

                } // for
            } // for

            return true;
        }

    }
}
