/*
 * Stores each contour as a ring of SweepEvent vertices entered at headVertex, together with a
 * packed flag byte, a bounding box and a version counter that the enumerator checks. Input
 * contours are filled through ContourBuilder, after which Simplify must run to drop collinear
 * vertices and set the orientation bit that IsPositive reads. Clones are filled through
 * ContourVertexAppender, which also grows the bounds. ContainsPoint and IsInside use the bounding
 * box as a quick reject before an even-odd crossing test, and the mutators that change the ring
 * bump the version.
 */
using System.Collections;
using System.Collections.Generic;
using AllaDex.PolyBoolean.c20;

/// <summary>
/// Represents a closed contour made of a ring of vertices.
/// </summary>
internal abstract class Contour : IEnumerable<SweepEvent>
{
    internal SweepEvent headVertex;
    internal Polygon owningPolygon;
    /// <summary>
    /// Wraps to zero after uint.MaxValue; ContourEnumerator captures it at creation and compares it
    /// on MoveNext and Reset.
    /// </summary>
    uint version;
    internal int vertexCount;
    internal Contour nextContour;
    internal GridPoint minBounds;
    internal GridPoint maxBounds;
    internal Contour tailContour;
    /// <summary>
    /// Bits 0-1 hold the ContourState, bit value 4 marks a subject contour, and bit value 8 marks
    /// positive orientation.
    /// </summary>
    byte flags;

    /// <summary>
    /// Pushes this contour onto the front of list and keeps the tailContour links as a ring in
    /// insertion order. After adding A, B and C the list head is C; C's tailContour is A, A's is B
    /// and B's is C, so the head's tailContour always reaches the first contour added.
    /// </summary>
    internal void AppendContour(ref Contour list)
    {
        if (list == null)
            tailContour = this;
        else
        {
            tailContour = list.tailContour;
            list.tailContour = this;
        }

        list = this;
    }

    internal void IncrementVersion()
    {
        if (version == uint.MaxValue)
            version = 0;
        else
            ++version;
    }

    public IEnumerator<SweepEvent> GetEnumerator()
    {
        return new ContourEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new ContourEnumerator(this);
    }

    public Contour(PolygonSource source)
    {
        flags = 0;
        if (source == PolygonSource.Subject)
            flags |= (byte)ContourFlags.SubjectFlag;

        // Bounds start inverted so the first IncludePoint sets both min and max to that point.
        minBounds.X = minBounds.Y = GridPoint.MaxCoordinate;
        maxBounds.X = maxBounds.Y = GridPoint.MinCoordinate;
        vertexCount = 0;
    }

    /// <summary>
    /// Gets the polygon that holds the contour.
    /// </summary>
    public Polygon Polygon()
    {
        return owningPolygon;
    }

    /// <summary>
    /// Gets true if the contour is an outer contour.
    /// </summary>
    public bool IsPositive()
    {
        return (flags & (byte)ContourFlags.OrientationFlag) != 0;
    }

    internal bool IsSubject()
    {
        return (flags & (byte)ContourFlags.SubjectFlag) != 0;
    }

    internal ContourState State()
    {
        return (ContourState)(byte)(flags & (byte)ContourFlags.StateMask);
    }

    internal void State(ContourState value)
    {
        // The two state bits are cleared before the new state is OR-ed in, so setting Finished (2)
        // over Active (1) yields 2, not 3.
        flags = (byte)(flags & ~(int)ContourFlags.StateMask | (byte)value);
    }

    public void RemoveAllVertices()
    {
        // UnlinkVertex advances headVertex past the vertex it removes, so this loop drains the
        // ring one head at a time.
        while (headVertex != null)
            UnlinkVertex(headVertex);

        headVertex = null;
        IncrementVersion();
    }

    internal void ResetVertexLinks()
    {
        // headVertex must be non-null, since the do-while dereferences it before the first test.
        SweepEvent vertex = headVertex;
        do
        {
            vertex.Payload = null;
            vertex = vertex.NextEvent;
        }
        while (vertex != headVertex);
    }

    /// <summary>
    /// Copies the ring in order through AddVertexOrCreate, which creates the new contour on the
    /// first vertex and grows its bounds. The count, flags and bounds are then copied from this
    /// contour over the clone's own, so the clone keeps this contour's state, subject and
    /// orientation bits.
    /// </summary>
    public Contour CloneAs(PolygonSource source)
    {
        Contour result = null;
        SweepEvent vertex = headVertex;

        try
        {
            do
            {
                ContourVertexAppender.AddVertexOrCreate(ref result, source, vertex.XCoordinate(), vertex.YCoordinate(), vertex.Data);
                vertex = vertex.NextEvent;
            }
            while (vertex != headVertex);

            result.vertexCount = vertexCount;
            result.flags = flags;
            result.minBounds = minBounds;
            result.maxBounds = maxBounds;
            return result;
        }
        catch (AllaDex.PolyBoolean.c20.Exception)
        {
            // On a library exception the partly built copy is emptied before the exception is
            // rethrown.
            result.RemoveAllVertices();
            throw;
        }
    }

    protected static void AddVertex(Contour contour, PolygonSource source, int x, int y, object data)
    {
        SweepEvent vertex = SweepEvent.Create(source, x, y, data);

        // The first vertex becomes the head and is tied to the contour directly; later vertices
        // are inserted after the head's predecessor, which is the end of the ring, so vertices
        // keep their input order.
        if (contour.headVertex == null)
        {
            contour.headVertex = vertex;
            vertex.Contour = contour;
            contour.vertexCount++;
            return;
        }

        vertex.InsertAfter(contour.headVertex.PreviousEvent);
    }

    public void RemoveVertex(SweepEvent vertex)
    {
        if (vertex.GetContour() != this)
            throw new InvalidArgumentException("Vertex does not belongs this contour.");

        UnlinkVertex(vertex);
        IncrementVersion();
    }

    internal void UnlinkVertex(SweepEvent vertex)
    {
        // Moving the head forward first keeps headVertex valid; a lone vertex links to itself, so
        // the head stays the same and is cleared instead.
        if (vertex == headVertex)
            headVertex = vertex.NextEvent;

        if (vertex == headVertex)
            headVertex = null;

        vertex.Unlink();
        vertexCount--;
    }

    /// <summary>
    /// Grows the stored bounding box so that it includes (x, y).
    /// </summary>
    internal void IncludePoint(int x, int y)
    {
        if (minBounds.X > x)
            minBounds.X = x;
        if (minBounds.Y > y)
            minBounds.Y = y;
        if (maxBounds.X < x)
            maxBounds.X = x;
        if (maxBounds.Y < y)
            maxBounds.Y = y;
    }

    /// <summary>
    /// A zero cross product of the two edge vectors means the points are collinear, repeated points
    /// included. The long casts keep the product exact, because coordinate differences can reach
    /// 2^20 and their product would exceed the int range.
    /// </summary>
    static bool IsCollinear(GridPoint first, GridPoint second, GridPoint third)
    {
        return (long)(second.X - first.X) * (long)(third.Y - second.Y) == (long)(second.Y - first.Y) * (long)(third.X - second.X);
    }

    /// <summary>
    /// Removes collinear vertices and detects the orientation of the contour.
    /// </summary>
    /// <returns>false if the contour is degenerate, true if not.</returns>
    public bool Simplify()
    {
        if (headVertex == null || vertexCount < 3)
            return false;

        // The starting count is kept so that the version is bumped only if vertices were removed.
        int originalCount = vertexCount;
        SweepEvent previous = headVertex;
        SweepEvent current = previous.NextEvent;
        int index = 0;
        int limit;
        SweepEvent next;

        // Walks consecutive triples. Each removal adds a step to limit because the walk steps back
        // to recheck the previous vertex against its new neighbour, and one more step when the
        // successor is the head, so the wrap-around triple is tested again. For example,
        // (0,0),(2,0),(4,0),(4,4),(0,4) loses (2,0) and ends with four vertices.
        for (limit = vertexCount; index < limit; index++)
        {
            next = current.NextEvent;
            if (IsCollinear(previous.Point, current.Point, next.Point))
            {
                limit++;
                if (next == headVertex)
                    limit++;

                vertexCount--;
                // Fewer than three vertices cannot enclose any area, so the contour is reported as
                // degenerate at once.
                if (vertexCount < 3)
                    return false;

                // The head is moved off a vertex before that vertex is unlinked, so the ring stays
                // reachable.
                if (current == headVertex)
                    headVertex = previous;

                current.Unlink();
                current = previous;
                previous = current.PreviousEvent;
            }
            else
            {
                previous = current;
                current = next;
            }
        }

        current = headVertex;
        previous = current.PreviousEvent;
        // Accumulates twice the signed area with the trapezoid formula. For
        // (0,0),(4,0),(4,4),(0,4), only the edge from (4,4) to (0,4) contributes: 4 times 8 is 32,
        // twice the area of 16, and the positive sign sets the orientation bit.
        long area = 0L;
        do
        {
            area += (long)(previous.XCoordinate() - current.XCoordinate()) * (long)(previous.YCoordinate() + current.YCoordinate());
            previous = current;
            current = current.NextEvent;
        }
        while (current != headVertex);

        // Zero area can remain after collinear removal, as in the bowtie (0,0),(2,2),(2,0),(0,2),
        // whose two lobes cancel; such a contour is treated as degenerate.
        if (area == 0L)
            return false;

        if (area < 0L)
            flags = (byte)(flags & ~(int)ContourFlags.OrientationFlag);
        else
            flags |= (byte)ContourFlags.OrientationFlag;

        if (originalCount != vertexCount)
            IncrementVersion();

        return true;
    }

    /// <summary>
    /// Swaps each vertex's next and previous links in one pass around the ring, then flips the
    /// orientation bit so IsPositive matches the new direction; headVertex stays the same.
    /// </summary>
    public void Reverse()
    {
        SweepEvent vertex = headVertex;
        SweepEvent next;
        do
        {
            next = vertex.NextEvent;
            vertex.NextEvent = vertex.PreviousEvent;
            vertex.PreviousEvent = next;
            vertex = next;
        }
        while (next != headVertex);

        flags ^= (byte)ContourFlags.OrientationFlag;
        IncrementVersion();
    }

    /// <summary>
    /// Reads the vertices themselves rather than minBounds and maxBounds, and widens the min and
    /// max that the caller seeds.
    /// </summary>
    public void ExpandBounds(ref GridPoint min, ref GridPoint max)
    {
        foreach (SweepEvent vertex in this)
        {
            if (min.X > vertex.XCoordinate())
                min.X = vertex.XCoordinate();
            if (max.X < vertex.XCoordinate())
                max.X = vertex.XCoordinate();
            if (min.Y > vertex.YCoordinate())
                min.Y = vertex.YCoordinate();
            if (max.Y < vertex.YCoordinate())
                max.Y = vertex.YCoordinate();
        }
    }

    /// <summary>
    /// True when inner's box lies within outer's box; the edges are allowed to touch.
    /// </summary>
    static bool BoundsWithin(Contour inner, Contour outer)
    {
        if (inner.minBounds.X >= outer.minBounds.X && inner.minBounds.Y >= outer.minBounds.Y && inner.maxBounds.X <= outer.maxBounds.X)
            return inner.maxBounds.Y <= outer.maxBounds.Y;

        return false;
    }

    /// <summary>
    /// The comparisons are strict, so a point on the box edge counts as outside and ContainsPoint
    /// returns false for it without walking the edges.
    /// </summary>
    static bool StrictlyInsideBounds(int x, int y, Contour contour)
    {
        if (x > contour.minBounds.X && y > contour.minBounds.Y && x < contour.maxBounds.X)
            return y < contour.maxBounds.Y;

        return false;
    }

    public bool ContainsPoint(GridPoint point)
    {
        if (!StrictlyInsideBounds(point.X, point.Y, this))
            return false;

        // Even-odd rule: each edge that crosses the horizontal line through the point to the right
        // of the point toggles inside. The half-open y test includes the lower end and excludes
        // the upper, so a vertex shared by two edges is not counted twice.
        bool inside = false;
        foreach (SweepEvent vertex in this)
        {
            SweepEvent previous = vertex.PreviousEvent;
            if (vertex.YCoordinate() <= point.Y && point.Y < previous.YCoordinate() &&
                (long)(previous.YCoordinate() - vertex.YCoordinate()) * (long)(point.X - vertex.XCoordinate()) < (long)(point.Y - vertex.YCoordinate()) * (long)(previous.XCoordinate() - vertex.XCoordinate()))
                inside = !inside;
            else if (previous.YCoordinate() <= point.Y && point.Y < vertex.YCoordinate() &&
                (long)(previous.YCoordinate() - vertex.YCoordinate()) * (long)(point.X - vertex.XCoordinate()) > (long)(point.Y - vertex.YCoordinate()) * (long)(previous.XCoordinate() - vertex.XCoordinate()))
                inside = !inside;
        }

        return inside;
    }

    /// <summary>
    /// Checks bounding-box containment first, then tests only headVertex against other; a null
    /// other, as from a polygon with no contours, gives false.
    /// </summary>
    internal bool IsInside(Contour other)
    {
        if (other != null && BoundsWithin(this, other))
            return other.ContainsPoint(this.headVertex.Point);

        return false;
    }

    /// <summary>
    /// Yields headVertex first, then follows NextEvent until it comes back round to the head;
    /// reading Current before the first MoveNext or after the last goes to ValidateCurrent.
    /// </summary>
    class ContourEnumerator : EnumeratorBase, IEnumerator<SweepEvent>
    {
        SweepEvent current;
        Contour contour;

        public ContourEnumerator(Contour contour)
            : base(contour.version)
        {
            this.contour = contour;
            current = null;
        }

        SweepEvent GetCurrent()
        {
            if (current == null)
                ValidateCurrent();

            return current;
        }

        SweepEvent IEnumerator<SweepEvent>.Current
        {
            get { return GetCurrent(); }
        }

        void System.IDisposable.Dispose()
        {
        }

        object IEnumerator.Current
        {
            get { return GetCurrent(); }
        }

        void IEnumerator.Reset()
        {
            CheckVersion(contour.version);
            state = EnumState.NotStarted;
            current = null;
        }

        bool IEnumerator.MoveNext()
        {
            // Before each step, compares the contour's current version with the one captured at
            // construction.
            CheckVersion(contour.version);

            if (state == EnumState.NotStarted)
            {
                if (contour.headVertex == null)
                {
                    state = EnumState.Finished;
                    return false;
                }

                current = contour.headVertex;
                state = EnumState.Running;
                return true;
            }

            if (state == EnumState.Finished)
                return false;

            current = current.NextEvent;
            if (current == contour.headVertex)
            {
                current = null;
                state = EnumState.Finished;
                return false;
            }

            return true;
        }
    }

    internal enum ContourState : byte
    {
        Initial = 0,
        Active = 1,
        Finished = 2,
        Excluded = 3,
    }

    /// <summary>
    /// Bit layout for flags; StateMask covers the two low bits, which hold a ContourState value
    /// from 0 to 3.
    /// </summary>
    enum ContourFlags : byte
    {
        StateMask = 3,
        SubjectFlag = 4,
        OrientationFlag = 8,
    }
}

/// <summary>
/// Contour that is filled vertex by vertex from input data.
/// </summary>
internal class ContourBuilder : Contour
{
    internal ContourBuilder(PolygonSource source)
        : base(source)
    {
    }

    /// <summary>
    /// Appends at the end of the ring and bumps the version, but does not grow the bounding box as
    /// the appender does.
    /// </summary>
    public void AddVertex(PolygonSource source, int x, int y, object data)
    {
        Contour.AddVertex(this, source, x, y, data);
        IncrementVersion();
    }
}

/// <summary>
/// Contour that is created on demand while vertices are appended.
/// </summary>
internal class ContourVertexAppender : Contour
{
    internal ContourVertexAppender(PolygonSource source)
        : base(source)
    {
    }

    /// <summary>
    /// Creates the contour on the first call, so callers start with a null reference; each vertex
    /// also widens the bounds.
    /// </summary>
    internal static void AddVertexOrCreate(ref Contour contour, PolygonSource source, int x, int y, object data)
    {
        if (contour == null)
            contour = new ContourVertexAppender(source);

        Contour.AddVertex(contour, source, x, y, data);
        contour.IncludePoint(x, y);
    }
}
