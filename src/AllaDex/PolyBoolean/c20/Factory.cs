/*
 * Converts caller data into internal regions and back. The constructor reads each operand through
 * an IRegionIterator, rejecting out-of-range coordinates and wrongly wound contours, and runs the
 * clipper once when both operands are non-empty. CalculateResult can then be called for any
 * operation: it picks or computes a result region, optionally triangulates it, replays it into an
 * IRegionBuilder and clears the temporary region afterwards. An operand passed as null, or one
 * whose contours are all dropped as degenerate, is held as null, and ExtractResult then copies the
 * other operand or returns nothing.
 */
#pragma warning disable 1591

namespace AllaDex.PolyBoolean.c20
{
    public class Factory
    {
        /// <summary>
        /// The accepted range is the signed 20-bit span, -2^19 to 2^19-1; ExtractPolygons throws
        /// CoordinateOutOfRangeException for any vertex outside it.
        /// </summary>
        public const int MaxCoordinatesValue = 524287;
        public const int MinCoordinatesValue = -524288;

        Region subject;
        Region clip;
        /// <summary>
        /// Set only when both operands are non-null, which is the one case where ExtractResult
        /// reads it.
        /// </summary>
        internal PolygonClipper combiner;

        public Factory(IRegionIterator iterator, object subject, object clip)
        {
            if (iterator == null)
                throw new InvalidArgumentException();

            if (subject != null)
                this.subject = this.ExtractPolygons(iterator, subject, PolygonSource.Subject);

            if (clip != null)
                this.clip = this.ExtractPolygons(iterator, clip, PolygonSource.Clip);

            // Execute runs once here, so every later CalculateResult call reads from the same
            // prepared clipper.
            if ((this.subject != null) && (this.clip != null))
            {
                this.combiner = new PolygonClipper(this.subject, this.clip);
                this.combiner.Execute();
            }
        }

        ~Factory()
        {
            if (this.subject != null)
                this.subject.Clear();

            if (this.clip != null)
                this.clip.Clear();
        }

        public object CalculateResult(Operation operation, IRegionBuilder regionBuilder, bool triangulateResultRegion)
        {
            if (regionBuilder == null)
                throw new InvalidArgumentException("regionBuilder can not be null reference.");

            switch (operation)
            {
                case Operation.AND:
                case Operation.OR:
                case Operation.XOR:
                case Operation.SAB:
                case Operation.SBA:
                    Region resultSet = this.ExtractResult(operation, triangulateResultRegion);
                    // A null or empty result is reported as a null return, and the builder is
                    // never asked to create a region.
                    if ((resultSet == null) || resultSet.IsEmpty())
                        return null;

                    try
                    {
                        if (triangulateResultRegion)
                            resultSet.Triangulate(-1);

                        object res = regionBuilder.CreateNewRegion();
                        foreach (Polygon polygon in resultSet)
                        {
                            object ph = regionBuilder.AddNewPolygon();
                            foreach (Contour contour in polygon)
                            {
                                regionBuilder.AddNewContour();
                                foreach (SweepEvent vertex in contour)
                                {
                                    // Data still carries the object the iterator supplied, so the
                                    // builder sees the caller's vertex with its coordinates; when
                                    // triangulating, Data is then replaced by the builder's handle
                                    // so AddTriangle below receives builder handles.
                                    object vh = regionBuilder.AddVertex(vertex.Data, vertex.XCoordinate(), vertex.YCoordinate());
                                    if (triangulateResultRegion)
                                        vertex.Data = vh;
                                }
                            }

                            if (triangulateResultRegion)
                            {
                                foreach (Triangle triangulation in polygon.triangles)
                                    regionBuilder.AddTriangle(ph, triangulation.First.Data, triangulation.Second.Data, triangulation.Third.Data);
                            }
                        }

                        return res;
                    }
                    finally
                    {
                        // The result region is a temporary copy or computed set, so it is emptied
                        // on success and on failure alike.
                        resultSet.Clear();
                    }
                default:
                    throw new InvalidArgumentException("Invalid operation.");
            }
        }

        Region ExtractPolygons(IRegionIterator iterator, object region, PolygonSource source)
        {
            iterator.Initialize(region);
            Region result = new Region();
            while (iterator.NextPolygon())
            {
                bool isOuter = true;
                Polygon polygon = new Polygon();
                while (iterator.NextContour())
                {
                    ContourBuilder contour = new ContourBuilder(source);
                    int x, y;
                    object vertex;
                    while (iterator.NextVertex(out vertex, out x, out y))
                    {
                        // The check runs before AddVertex, so one bad vertex aborts the whole
                        // extraction and no partial region is returned.
                        if ((x > MaxCoordinatesValue) ||
                            (x < MinCoordinatesValue) ||
                            (y > MaxCoordinatesValue) ||
                            (y < MinCoordinatesValue))
                            throw new CoordinateOutOfRangeException("Vertex coordinates is out of allowable coordinates range.");

                        contour.AddVertex(source, x, y, vertex);
                    }

                    // A degenerate contour is dropped; if no outer contour has been accepted yet,
                    // reading of this polygon's contours stops here.
                    if (!contour.Simplify())
                        if (!isOuter)
                            continue;
                        else
                            break;

                    // The first kept contour must be positive (outer) and every later one negative
                    // (a hole); an outer contour with the opposite winding throws.
                    if (isOuter == contour.IsPositive())
                        polygon.AddContour((Contour)contour);
                    else
                        throw new InvalidArgumentException("Invalid contour orientation");

                    isOuter = false;
                }

                // A polygon whose contours were all dropped is not added.
                if (polygon.FirstContour() != null)
                    result.AddPolygon(polygon);
            }

            if (result.IsEmpty())
                return null;

            return result;
        }

        Region ExtractResult(Operation operation, bool triangulate)
        {
            // The triangulation choice travels to the clone or clipper as a PolygonSource: Both
            // when triangulating, None otherwise.
            PolygonSource source = triangulate ? PolygonSource.Both : PolygonSource.None;

            if ((this.subject == null) && (this.clip == null))
                return null;

            // With only the subject present, OR, XOR and SAB reduce to a copy of the subject,
            // while AND and SBA fall through to null; the clip-only branch mirrors this, with SBA
            // in place of SAB.
            if ((this.clip == null) && (this.subject != null))
            {
                if ((operation == Operation.OR) ||
                    (operation == Operation.XOR) ||
                    (operation == Operation.SAB))
                    return this.subject.CloneAs(source);
            }
            else if ((this.subject == null) && (this.clip != null))
            {
                if ((operation == Operation.OR) ||
                    (operation == Operation.XOR) ||
                    (operation == Operation.SBA))
                    return this.clip.CloneAs(source);
            }
            else
                return this.combiner.ComputeResult(operation, source);

            return null;
        }
    }
}

#pragma warning restore 1591
