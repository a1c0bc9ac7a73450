/*
 * Triangulates a polygon made of one or more contours in three stages. BuildTriangulation inserts
 * the contour segments in a seeded random order into a search structure of LinkWrapper nodes; the
 * leaves hold VertexRing regions, each lying between a FromEvent point and a ToEvent point and
 * bounded on its sides by the segments StartEvent and EndEvent. TraverseRegions then walks the
 * regions depth first and adds diagonals through AddDiagonal, which splits or joins the SpanRecord
 * rings into chains. TriangulateMonotonePolygons cuts each chain into triangles with a stack.
 * Triangles are written into the preallocated polygon.triangles, and a count mismatch throws.
 */
using System;
using AllaDex.PolyBoolean.c20;

class PolygonTriangulator : IDisposable
{
    #region Sweep State

    /// <summary>
    /// Head of the circular list of regions; the VertexRing constructors and RemoveFromRing update
    /// it through ref.
    /// </summary>
    private VertexRing rings;
    private ScanEvent[] sweepVertexArray;
    private Polygon polygon;
    /// <summary>
    /// triCandidates[k] is a span on chain k. Slot 0 holds the first contour, and AddDiagonal fills
    /// one new slot per diagonal, up to the vertex count.
    /// </summary>
    private SpanRecord[] triCandidates;
    private uint triCandidatesCount;
    /// <summary>
    /// Index of the next shuffled segment that NextSegment hands out.
    /// </summary>
    private uint nextSweepVertexIndex;
    private ScanEvent[] stack;
    private uint resultCount;
    private bool disposed = false;
    /// <summary>
    /// Sentinel events at the extreme coordinates; they bound the top and bottom regions that
    /// SeedState creates.
    /// </summary>
    private readonly ScanEvent bigRVert;
    private readonly ScanEvent bigLVert;

    #endregion Sweep State

    #region Sweep State Methods

    public PolygonTriangulator()
    {
        bigRVert = new ScanEvent(GridPoint.MaxCoordinate, GridPoint.MaxCoordinate, null);
        bigLVert = new ScanEvent(GridPoint.MinCoordinate, GridPoint.MinCoordinate, null);
    }

    // Called by garbage collector.
    //
    ~PolygonTriangulator()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Managed sweep state is released only on an explicit Dispose, not on the finalizer path.
    /// disposed is set on every call, so later calls do nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (!disposed)
        {
            if (disposing)
            {
                CleanUpSweepState();
            }

            UnmanagedCleanUp();
        }

        disposed = true;
    }

    private void CleanUpSweepState()
    {
        // The loop relies on RemoveFromRing advancing rings through the ref until it becomes null.
        while (rings != null)
            rings.RemoveFromRing(ref rings);

        sweepVertexArray = null;
        polygon = null;
        triCandidates = null;
        triCandidatesCount = 0;
        nextSweepVertexIndex = 0;
        stack = null;
        resultCount = 0;
    }

    private void UnmanagedCleanUp()
    {
    }

    public void Reset()
    {

    }

    /// <summary>
    /// State from any earlier call is dropped first. The seed fixes the segment shuffle, so equal
    /// seeds give the same triangulation. On failure polygon.triangles is set to null and the
    /// exception is rethrown. Stack exhaustion during the recursive traversal is reported as
    /// HugePolygonException instead; that exception is thrown from a catch clause, so the second
    /// clause never sees it and triangles keeps its array.
    /// </summary>
    public void Triangulate(Polygon polygon, int seed)
    {
        CleanUpSweepState();

        this.polygon = polygon;

        int numSweepVertices = 0;
        foreach (Contour r in polygon)
        {
            numSweepVertices += r.vertexCount;
        }

        try
        {
            this.triCandidates = new SpanRecord[numSweepVertices];
            this.sweepVertexArray = new ScanEvent[numSweepVertices];

            this.triCandidates[0] = null;

            // now we thread them together.

            uint i = 0;
            uint contourCount = 0;

            foreach (Contour ring in polygon)
            {
                SpanRecord firstSpan = null;

                // Each new span is linked in right after firstSpan. For contour vertices a, b, c
                // the Next order is therefore a, c, b, and the Previous order is a, b, c.
                foreach (ScanEvent v in ring)
                {
                    SpanRecord span = new SpanRecord();

                    span.Event = v;
                    if (firstSpan == null)
                    {
                        // Empty ring.
                        firstSpan = span;
                        span.Next = span;
                        span.Previous = span;
                    }
                    else
                    {
                        // ring already has vertices.
                        span.Next = firstSpan.Next;
                        span.Next.Previous = span;
                        span.Previous = firstSpan;
                        firstSpan.Next = span;
                    }

                    // Bits counts the spans and child slots a vertex owns; it starts at one.
                    v.Ranges[0] = span;
                    v.Bits = 1;
                }

                foreach (ScanEvent v in ring)
                {
                    // Children[0] is the contour successor. Each vertex also stands in
                    // sweepVertexArray for the segment from it to that successor.
                    v.Children[0] = v.GetNext();
                    sweepVertexArray[i++] = v;
                }

                // Only the first contour seeds chain 0; the rings of the other contours get
                // spliced into chains by the diagonals that reach them.
                if (contourCount == 0)
                    this.triCandidates[0] = firstSpan;

                contourCount++;
            }

            if (numSweepVertices != i || contourCount <= 0 || i < 3)
                throw new InternalErrorException();

            // n vertices over h contours give n - 2 + 2(h - 1) triangles. Example: a square with a
            // triangular hole gives 7 - 2 + 2 = 7.
            uint triangleCount = (i - 2) + 2 * (contourCount - 1);

            polygon.triangles = new Triangle[triangleCount];

            BuildTriangulation(seed);

            // One slot more than the vertex count, for TriangulateMonotonePolygon.
            this.stack = new ScanEvent[numSweepVertices + 1];
            this.TraverseRegions();
            this.TriangulateMonotonePolygons();

            if (triangleCount != resultCount)
            {
                throw new InternalErrorException();
            }
        }
        catch (InsufficientExecutionStackException)
        {
            // deep recursion runs out of stack.
            throw new HugePolygonException();
        }
        catch
        {
            polygon.triangles = null;
            throw;
        }
    }

    /// <summary>
    /// Writes into the next preallocated slot; going past the count computed in Triangulate throws.
    /// </summary>
    public void AddTriangle(ScanEvent ia, ScanEvent ib, ScanEvent ic)
    {
        if (resultCount >= this.polygon.triangles.GetLength(0))
        {
            throw new InternalErrorException();
        }

        polygon.triangles[resultCount].First = ia;
        polygon.triangles[resultCount].Second = ib;
        polygon.triangles[resultCount].Third = ic;

        resultCount++;
    }

    #endregion Sweep State Methods

    #region Shuffle Methods

    private static double Log(double value)
    {
        return Math.Log(value);
    }

    /// <summary>
    /// Counts how many natural logarithms bring n below 1, then subtracts one. For n = 100 the
    /// values are 100, 4.61, 1.53, 0.42, which takes three steps, so the result is 2; n = 1 gives
    /// 0.
    /// </summary>
    private static uint LogStar(int n)
    {
        uint i = 0;
        double z = n;
        while (z >= 1)
        {
            i++;
            z = Log(z);
        }

        return i - 1;
    }

    /// <summary>
    /// The first shuffled segment seeds the structure, and every vertex starts its searches from
    /// that root. Each phase inserts segments up to SegmentsByPhase(n, phase). It then re-locates
    /// the endpoints of every segment not yet inserted, so later FindRegion calls start from a
    /// recent leaf instead of the root. For n = 100, logN is 2: phase one inserts segments 2 to 22,
    /// phase two inserts 23 to 66, and the final loop inserts 67 to 100.
    /// </summary>
    protected void BuildTriangulation(int seed)
    {
        Random rng = new Random(seed);

        this.nextSweepVertexIndex = 0;

        // randomize the order of the segments
        int originalLength = this.sweepVertexArray.GetLength(0);

        for (int repeat = 0; repeat < originalLength; repeat++)
        {
            int swapWith = rng.Next(0, originalLength);
            if (swapWith != repeat)
            {
                ScanEvent swap = this.sweepVertexArray[repeat];
                this.sweepVertexArray[repeat] = this.sweepVertexArray[swapWith];
                this.sweepVertexArray[swapWith] = swap;
            }
        }

        LinkWrapper root = SeedState(NextSegment());

        for (int i = 0; i < originalLength; i++)
        {
            ScanEvent v1 = sweepVertexArray[i];
            v1.InChain = v1.OutChain = root;
        }

        uint logN = LogStar(originalLength);

        uint n = SegmentsByPhase(originalLength, 0);

        for (uint phase = 1; phase <= logN; phase++)
        {
            uint phaseEnd = SegmentsByPhase(originalLength, phase);
            for (uint i0 = n + 1; i0 <= phaseEnd; i0++)
                this.ProcessEdge(NextSegment());
            for (uint i0 = nextSweepVertexIndex; i0 < originalLength; i0++)
            {
                Resolve(sweepVertexArray[i0]);                // locate both end points in the query structure
            }

            n = phaseEnd;
        }

        for (uint i0 = n + 1; i0 <= originalLength; i0++)
        {
            this.ProcessEdge(NextSegment());
        }

    }

    /// <summary>
    /// Left and Right choose by GridPoint.Compare; on a tie both return v2.
    /// </summary>
    private static ScanEvent Left(ScanEvent v1, ScanEvent v2)
    {
        if (GridPoint.Compare(v1.Point, v2.Point) >= 0)
            return v2;

        return v1;
    }

    private static ScanEvent Right(ScanEvent v1, ScanEvent v2)
    {
        if (GridPoint.Compare(v1.Point, v2.Point) <= 0)
            return v2;

        return v1;
    }

    /// <summary>
    /// Builds the structure for the first segment. root is a point node on the greater endpoint;
    /// its Previous child is a point node on the lesser endpoint, whose Next child is a segment
    /// node. The four leaves hold the top and bottom regions and the two regions on either side of
    /// the segment. Each node's own Next holds its parent. The neighbour fields link the two side
    /// regions to top and bottom: Upper/Lower at their ToEvent end and Previous/Successor at their
    /// FromEvent end.
    /// </summary>
    private LinkWrapper SeedState(ScanEvent segment)
    {
        LinkWrapper lowerNode = LinkWrapper.CreatePrimary();
        lowerNode.AsPrimary().Event = Left(segment, segment.GetNext());
        LinkWrapper root = LinkWrapper.CreatePrimary();
        root.AsPrimary().Event = Right(segment, segment.GetNext());
        root.AsPrimary().Previous = lowerNode;

        LinkWrapper segmentNode = LinkWrapper.CreateSecondary();
        lowerNode.AsPrimary().Next = segmentNode;
        LinkWrapper aboveLeaf = LinkWrapper.CreateEmpty();
        root.AsPrimary().Next = aboveLeaf;
        LinkWrapper belowLeaf = LinkWrapper.CreateEmpty();
        lowerNode.AsPrimary().Previous = belowLeaf;
        LinkWrapper leftLeaf = LinkWrapper.CreateEmpty();
        segmentNode.AsSecondary().Next = leftLeaf;
        LinkWrapper rightLeaf = LinkWrapper.CreateEmpty();
        segmentNode.AsSecondary().Previous = rightLeaf;

        lowerNode.Next = aboveLeaf.Next = root;
        segmentNode.Next = belowLeaf.Next = lowerNode;
        rightLeaf.Next = leftLeaf.Next = segmentNode;

        VertexRing leftRegion = new VertexRing(ref rings);
        VertexRing rightRegion = new VertexRing(ref rings);
        VertexRing bottomRegion = new VertexRing(ref rings);
        VertexRing topRegion = new VertexRing(ref rings);

        leftRegion.ToEvent = rightRegion.ToEvent = topRegion.FromEvent = root.AsPrimary().Event;
        bottomRegion.ToEvent = rightRegion.FromEvent = leftRegion.FromEvent = lowerNode.AsPrimary().Event;
        topRegion.ToEvent = this.bigRVert;
        bottomRegion.FromEvent = this.bigLVert;

        segmentNode.AsSecondary().Event = leftRegion.EndEvent = rightRegion.StartEvent = segment;

        leftRegion.Upper = rightRegion.Upper = (topRegion.Handle = aboveLeaf).SetRing(topRegion);
        leftRegion.Previous = rightRegion.Previous = (bottomRegion.Handle = belowLeaf).SetRing(bottomRegion);
        topRegion.Previous = bottomRegion.Upper = (leftRegion.Handle = leftLeaf).SetRing(leftRegion);
        topRegion.Successor = bottomRegion.Lower = (rightRegion.Handle = rightLeaf).SetRing(rightRegion);

        return root;
    }

    /// <summary>
    /// Returns ceil(n / log^h n), with the logarithm applied h times. For n = 100 this is 1 for h =
    /// 0, 22 for h = 1 and 66 for h = 2.
    /// </summary>
    private static uint SegmentsByPhase(int n, uint h)
    {
        double z = n;
        for (uint i = 0; i < h; i++)
            z = Log(z);

        return (uint)Math.Ceiling(n / z);
    }

    private ScanEvent NextSegment()
    {
        return sweepVertexArray[nextSweepVertexIndex++];
    }

    #endregion Shuffle Methods

    #region Region Methods

    /// <summary>
    /// Inserts the segment from segment to its successor. After the endpoints are ordered so that
    /// upper compares greater, SplitEdge makes sure a region boundary passes through each endpoint.
    /// The loop then walks the regions the segment crosses, from topRegion to bottomRegion,
    /// splitting each into current and right and relinking their neighbours. Finally, consecutive
    /// parts on each side that are bounded by the same two segments are merged.
    /// </summary>
    protected void ProcessEdge(ScanEvent segment)
    {
        ScanEvent upper = segment;
        ScanEvent lower = segment.GetNext();

        if (lower.Point.Equals(upper.Point))
            throw new InternalErrorException();

        VertexRing pending = null;
        LinkType linkType = LinkType.Primary;
        // InChain was located for a vertex's outgoing segment and OutChain for its incoming one,
        // so the two chains swap together with the endpoints.
        LinkWrapper upperChain = upper.InChain;
        LinkWrapper lowerChain = lower.OutChain;

        if (GridPoint.Compare(lower.Point, upper.Point) > 0)
        {
            ScanEvent swapEvent = upper;
            upper = lower;
            lower = swapEvent;
            LinkWrapper swapChain = upperChain;
            upperChain = lowerChain;
            lowerChain = swapChain;
        }

        VertexRing topRegion = this.SplitEdge(true, upperChain, upper, lower);
        VertexRing bottomRegion = this.SplitEdge(false, lowerChain, lower, upper);
        VertexRing lastRight = null;
        VertexRing firstRight = null;

        VertexRing next;
        for (VertexRing current = topRegion; current != null; current = next)
        {
            // A region reached in the walk must not start before lower; if it did, the walk would
            // have left the segment.
            if (GridPoint.Compare(current.FromEvent.Point, lower.Point) < 0)
                throw new InternalErrorException();

            VertexRing right = this.SplitAt(current, segment);

            if (current != topRegion)
            {
                if (current.Upper == null || current.Lower == null)
                    throw new InternalErrorException();

                FixNodes(current, right, ref pending, linkType);
            }
            else
            {
                // At the first crossed region only the upper neighbours need dividing. With two,
                // Lower moves to right; with one, FixUpperNeighbor decides from where upper sits.
                firstRight = right;
                if (current.Upper != null)
                {
                    if (current.Lower != null)
                    {
                        right.Upper = current.Lower;
                        right.Upper.Previous = right;
                        current.Lower = right.Lower = null;
                    }
                    else
                    {
                        FixUpperNeighbor(current, right, upper.Point);
                    }
                }
            }

            // While the region's bottom point is not lower, the segment continues into the next
            // region down. With two lower neighbours, SplitLowerNeighbors picks the one the
            // segment enters. With one, FixLowerNeighbors gives that neighbour to both parts and
            // may park a third region in pending for the next pass.
            if (!current.FromEvent.Point.Equals(lower.Point))
            {
                if (current.Previous == null)
                    throw new InternalErrorException();

                if (current.Successor != null)
                    next = SplitLowerNeighbors(current, right, upper.Point, lower.Point);
                else
                    next = FixLowerNeighbors(current, right, ref pending, ref linkType);
            }
            else
            {
                // The walk must end at bottomRegion, whose lower neighbours are divided between
                // current and right just as the first region's upper ones were.
                if (bottomRegion != current)
                    throw new InternalErrorException();

                lastRight = right;
                if (current.Previous != null)
                {
                    if (current.Successor != null)
                    {
                        VertexRing below = current.Successor;
                        current.Previous.Upper = current;
                        below.Upper = right;
                        right.Previous = below;
                        below.Lower = null;
                        current.Successor = right.Successor = current.Previous.Lower = null;
                    }
                    else
                    {
                        FixLowerNeighbor(current, right, lower.Point);
                    }
                }

                next = null;
            }

            // The segment becomes current's EndEvent and right's StartEvent.
            current.EndEvent = right.StartEvent = segment;
        }

        if (firstRight == null || lastRight == null)
            throw new InternalErrorException();

        // Splitting can leave stacks of regions on one side that share both boundary segments;
        // Primary merges along the current parts and Secondary along the right parts.
        this.MergeRegions(segment, topRegion, bottomRegion, LinkType.Primary);
        this.MergeRegions(segment, firstRight, lastRight, LinkType.Secondary);
    }

    /// <summary>
    /// Stores the leaf reached for each of the vertex's two segments, so that the next search
    /// starts there.
    /// </summary>
    private static void Resolve(ScanEvent segment)
    {
        segment.InChain = FindRegion(segment, segment.GetNext(), segment.InChain).Handle;
        segment.OutChain = FindRegion(segment, segment.GetPrevious(), segment.OutChain).Handle;
    }

    /// <summary>
    /// Takes the cross product with its origin at the lesser of start and end and its first vector
    /// pointing to the greater one. When first lies on the line, second decides; the result is true
    /// only for a strictly positive value. Example with end comparing greater: start (0,0), end
    /// (2,0), first (1,1) gives cross((2,0),(1,1)) = 2, so the result is true.
    /// </summary>
    internal static bool IsAbove(ScanEvent first, ScanEvent second, GridPoint start, GridPoint end)
    {
        long cross;
        if (GridPoint.Compare(end, start) < 0)
        {
            cross = Cross2DAt(start, end, first.Point);
            if (cross == 0)
                cross = Cross2DAt(start, end, second.Point);
        }
        else
        {
            cross = Cross2DAt(end, start, first.Point);
            if (cross == 0)
                cross = Cross2DAt(end, start, second.Point);
        }

        return cross > 0;
    }

    /// <summary>
    /// Descends from node to a leaf. A point node sends greater points to Next and all others to
    /// Previous; a point equal to the node's point is ordered by other instead. A segment node
    /// sends points for which IsAbove holds to Next. When point is an endpoint of that segment, the
    /// test uses other instead, and a pair with equal Y is decided by X alone.
    /// </summary>
    private static VertexRing FindRegion(ScanEvent point, ScanEvent other, LinkWrapper node)
    {
        while (node.GetKind() != NodeBase.NodeKind.Ring)
        {
            if (node.GetKind() == NodeBase.NodeKind.Primary)
            {
                PrimaryLink link = node.AsPrimary();
                GridPoint p = link.Event.Point;
                int side;
                if (point.Point.Equals(p))
                    side = GridPoint.Compare(other.Point, p);
                else
                    side = GridPoint.Compare(point.Point, p);

                if (side > 0)
                    node = link.Next;
                else
                    node = link.Previous;
            }
            else
            {
                SecondaryLink link = node.AsSecondary();
                GridPoint start = link.Event.Point;
                GridPoint end = link.Event.GetNext().Point;

                if (point.Point.Equals(start) || point.Point.Equals(end))
                {
                    if (point.Point.Y == other.Point.Y)
                        node = other.Point.X < point.Point.X ? link.Next : link.Previous;
                    else
                        node = IsAbove(other, point, start, end) ? link.Next : link.Previous;
                }
                else
                {
                    node = IsAbove(point, other, start, end) ? link.Next : link.Previous;
                }
            }
        }

        return node.AsRing();
    }

    /// <summary>
    /// Returns the region the segment touches at point. If that region does not already have point
    /// on its boundary, it is cut at point: region keeps the part from point up and a new region
    /// below takes the part under it, with the lower neighbours that named region re-pointed to
    /// below. The leaf then gains a point node with one leaf for each part. The upper endpoint
    /// needs the part below it and the lower endpoint the part above it.
    /// </summary>
    protected VertexRing SplitEdge(bool upper, LinkWrapper chain, ScanEvent point, ScanEvent other)
    {
        VertexRing region = FindRegion(point, other, chain);

        if (!TouchesPoint(point.Point, region))
        {
            VertexRing below = new VertexRing(ref rings, region);
            region.FromEvent = below.ToEvent = point;
            region.Previous = below;
            below.Upper = region;
            region.Successor = below.Lower = null;

            ReplaceNeighbor(below.Previous, region, below);
            ReplaceNeighbor(below.Successor, region, below);

            LinkWrapper node = region.Handle;
            PrimaryLink link = node.EnsurePrimary(point);

            LinkWrapper aboveLeaf = LinkWrapper.CreateEmpty();
            link.Next = aboveLeaf;
            aboveLeaf.SetRing(region).Handle = aboveLeaf;
            aboveLeaf.Next = node;

            LinkWrapper belowLeaf = LinkWrapper.CreateEmpty();
            link.Previous = belowLeaf;
            belowLeaf.SetRing(below).Handle = belowLeaf;
            belowLeaf.Next = node;

            if (upper)
                region = below;
        }

        return region;
    }

    /// <summary>
    /// Re-points whichever upper link of neighbour named oldRegion; a null neighbour is skipped.
    /// </summary>
    private static void ReplaceNeighbor(VertexRing neighbor, VertexRing oldRegion, VertexRing newRegion)
    {
        if (neighbor != null)
        {
            if (neighbor.Upper == oldRegion)
                neighbor.Upper = newRegion;
            if (neighbor.Lower == oldRegion)
                neighbor.Lower = newRegion;
        }
    }

    private static bool HasEndpoint(ScanEvent segment, GridPoint point)
    {
        if (segment != null)
        {
            if (!point.Equals(segment.Point))
                return point.Equals(segment.GetNext().Point);

            return true;
        }

        return false;
    }

    /// <summary>
    /// True if point is the region's top or bottom point or an endpoint of either of its side
    /// segments.
    /// </summary>
    private static bool TouchesPoint(GridPoint point, VertexRing region)
    {
        if (!region.ToEvent.Point.Equals(point)
            && !region.FromEvent.Point.Equals(point)
            && !HasEndpoint(region.StartEvent, point))
            return HasEndpoint(region.EndEvent, point);

        return true;
    }

    /// <summary>
    /// Gives the region's leaf a segment node. Its Next child, the IsAbove side, keeps region; its
    /// Previous child holds a new region built from region, which is returned for the caller to
    /// relink.
    /// </summary>
    protected VertexRing SplitAt(VertexRing region, ScanEvent segment)
    {
        LinkWrapper leftLeaf = LinkWrapper.CreateEmpty();
        LinkWrapper rightLeaf = LinkWrapper.CreateEmpty();
        LinkWrapper node = region.Handle;
        VertexRing copy = new VertexRing(ref rings, region);

        SecondaryLink link = node.EnsureSecondary(segment);
        link.Next = leftLeaf;
        link.Previous = rightLeaf;
        leftLeaf.Next = rightLeaf.Next = node;

        leftLeaf.SetRing(region);
        rightLeaf.SetRing(copy);
        region.Handle = leftLeaf;
        copy.Handle = rightLeaf;

        return copy;
    }

    /// <summary>
    /// Walks down from first to last. A neighbour below that has segment as its boundary on this
    /// side and shares both side segments with current is absorbed: its parent now points at
    /// current's leaf, its lower neighbours and bottom point pass to current, and it leaves the
    /// ring. current is then tested again. Otherwise the walk moves to the neighbour examined last
    /// and stops when there is none.
    /// </summary>
    private void MergeRegions(ScanEvent segment, VertexRing first, VertexRing last, LinkType linkType)
    {
        VertexRing current = first;

        while (current != null && GridPoint.Compare(current.FromEvent.Point, last.FromEvent.Point) >= 0)
        {
            VertexRing below;
            bool merge;

            if (linkType == LinkType.Primary)
            {
                below = current.Previous;
                merge = (below != null && below.EndEvent == segment)
                        || ((below = current.Successor) != null && below.EndEvent == segment);
            }
            else
            {
                below = current.Previous;
                merge = (below != null && below.StartEvent == segment)
                        || ((below = current.Successor) != null && below.StartEvent == segment);
            }

            if (merge && current.StartEvent == below.StartEvent && current.EndEvent == below.EndEvent)
            {
                ReplaceChild(below.Handle.Next, below.Handle, current.Handle);
                ReplaceNeighbor(current.Previous = below.Previous, below, current);
                ReplaceNeighbor(current.Successor = below.Successor, below, current);
                current.FromEvent = below.FromEvent;
                below.RemoveFromRing(ref rings);
            }
            else
            {
                current = below;
            }
        }
    }

    /// <summary>
    /// Swaps whichever child of the segment node holds oldChild, falling back to Previous.
    /// </summary>
    private static void ReplaceChild(LinkWrapper parent, LinkWrapper oldChild, LinkWrapper newChild)
    {
        if (parent.AsSecondary().Next == oldChild)
        {
            parent.AsSecondary().Next = newChild;
            return;
        }

        parent.AsSecondary().Previous = newChild;
    }

    #endregion Region Methods

    #region Monotone Polygon Methods

    /// <summary>
    /// Starts on chain 0 from the first region that IsTriRegion accepts, and throws if no region
    /// qualifies. The walk enters through Upper when that is set, otherwise through Previous.
    /// </summary>
    private void TraverseRegions()
    {
        VertexRing start = null;

        VertexRing region = this.rings;

        do
        {
            if (IsTriRegion(region))
            {
                start = region;
                break;
            }
            region = region.NextRing;
        }
        while (region != this.rings);

        if (start == null)
        {
            throw new InternalErrorException();
        }

        triCandidatesCount = 1;
        if (start.Upper != null)
        {
            Traverse(0, start, start.Upper, Side.Upper);
            return;
        }

        Traverse(0, start, start.Previous, Side.Lower);
    }

    /// <summary>
    /// Accepts a region bounded by segments on both sides that has neighbours at no more than one
    /// of its two ends, and whose EndEvent segment runs toward a greater point.
    /// </summary>
    private static bool IsTriRegion(VertexRing region)
    {
        ScanEvent right = region.EndEvent;

        if (region.StartEvent == null || right == null
            || ((region.Upper != null || region.Lower != null)
                && (region.Previous != null || region.Successor != null)))
            return false;

        return GridPoint.Compare(right.GetNext().Point, right.Point) > 0;
    }

    private void TraverseOneSide(uint chain, VertexRing region, VertexRing from,
                                 VertexRing first, VertexRing second, bool downward)
    {
        Side side;
        if (downward)
            side = Side.Upper;
        else
            side = Side.Lower;

        if (first != null && second != null)
        {
            ScanEvent diagonalStart, diagonalEnd;
            if (downward)
            {
                diagonalStart = region.Successor.StartEvent;
                diagonalEnd = region.StartEvent;
            }
            else
            {
                diagonalStart = region.EndEvent;
                diagonalEnd = region.Upper.EndEvent;
            }

            if (from == second)
            {
                uint newChain = this.AddDiagonal(chain, diagonalEnd, diagonalStart);
                this.Traverse(chain, second, region, side);
                this.Traverse(newChain, first, region, side);
                return;
            }

            uint otherChain = this.AddDiagonal(chain, diagonalStart, diagonalEnd);
            this.Traverse(chain, first, region, side);
            this.Traverse(otherChain, second, region, side);
            return;
        }

        this.Traverse(chain, first, region, side);
    }

    /// <summary>
    /// Visits each region once. Where needed it adds a diagonal, then recurses into the neighbours
    /// with the chain index that owns each of them. The order of AddDiagonal's arguments follows
    /// the side and neighbour the walk came from, which decides which resulting chain keeps the
    /// current index. EnsureSufficientExecutionStack throws on deep recursion.
    /// </summary>
    private void Traverse(uint chain, VertexRing region, VertexRing from, Side side)
    {
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        if (region == null || region.Visited)
            return;

        region.Visited = true;

        // A region with neighbours at only one end is handled by TraverseOneSide: downward when
        // they are below it, upward when they are above it.
        if (region.Upper == null && region.Lower == null)
        {
            this.TraverseOneSide(chain, region, from, region.Previous, region.Successor, true);
            return;
        }

        if (region.Previous == null && region.Successor == null)
        {
            this.TraverseOneSide(chain, region, from, region.Upper, region.Lower, false);
            return;
        }

        // With two neighbours at both ends, a diagonal joins Successor's StartEvent to Upper's
        // EndEvent, and all four neighbours are visited, two on each chain.
        if (region.Upper != null && region.Lower != null)
        {
            if (region.Previous != null && region.Successor != null)
            {
                ScanEvent diagonalStart = region.Successor.StartEvent;
                ScanEvent diagonalEnd = region.Upper.EndEvent;

                if ((side == Side.Lower && region.Successor == from)
                    || (side == Side.Upper && region.Lower == from))
                {
                    uint newChain = this.AddDiagonal(chain, diagonalEnd, diagonalStart);
                    this.Traverse(chain, region.Lower, region, Side.Lower);
                    this.Traverse(chain, region.Successor, region, Side.Upper);
                    this.Traverse(newChain, region.Upper, region, Side.Lower);
                    this.Traverse(newChain, region.Previous, region, Side.Upper);
                    return;
                }

                uint otherChain = this.AddDiagonal(chain, diagonalStart, diagonalEnd);
                this.Traverse(chain, region.Upper, region, Side.Lower);
                this.Traverse(chain, region.Previous, region, Side.Upper);
                this.Traverse(otherChain, region.Lower, region, Side.Lower);
                this.Traverse(otherChain, region.Successor, region, Side.Upper);
                return;
            }

            this.TraverseTwoSides(chain, region, from, side,
                                  region.Upper, region.Lower, region.Previous, region.Successor,
                                  true, region.FromEvent.Point, region.StartEvent.GetNext().Point);
            return;
        }

        if (region.Previous != null && region.Successor != null)
        {
            this.TraverseTwoSides(chain, region, from, side,
                                  region.Previous, region.Successor, region.Upper, region.Lower,
                                  false, region.ToEvent.Point, region.StartEvent.Point);
            return;
        }

        // With one neighbour at each end, a diagonal is needed only when the top and bottom points
        // lie on opposite side segments. The two tests cover both arrangements; otherwise the walk
        // simply continues.
        if (region.ToEvent.Point.Equals(region.StartEvent.Point)
            && region.FromEvent.Point.Equals(region.EndEvent.Point))
        {
            this.TraverseWithDiagonal(region, chain, region.EndEvent, region.StartEvent, side);
            return;
        }

        if (region.ToEvent.Point.Equals(region.EndEvent.GetNext().Point)
            && region.FromEvent.Point.Equals(region.StartEvent.GetNext().Point))
        {
            this.TraverseWithDiagonal(region, chain, region.EndEvent.GetNext(), region.StartEvent.GetNext(), side);
            return;
        }

        this.Traverse(chain, region.Upper, region, Side.Lower);
        this.Traverse(chain, region.Previous, region, Side.Upper);
    }

    /// <summary>
    /// Hands out chain slots in order; there are as many slots as vertices.
    /// </summary>
    private uint NextChainIndex()
    {
        if (triCandidatesCount >= triCandidates.GetLength(0))
            throw new InternalErrorException();

        return triCandidatesCount++;
    }

    /// <summary>
    /// Inserts the pair from–to into the span rings. With Next order fp → fromSpan and toSpan → tn
    /// before the call, afterwards toSpan → fromSpan → … belongs to chain and fp → newFrom → newTo
    /// → tn → … belongs to newChain. A single ring is split this way, and two separate rings are
    /// joined into one. Both vertices gain a span and a child, and each Children[k] stays equal to
    /// Ranges[k].Previous.Event.
    /// </summary>
    private uint AddDiagonal(uint chain, ScanEvent from, ScanEvent to)
    {
        uint newChain = this.NextChainIndex();
        uint fromIndex = this.FindAngleIndex(from, to);
        uint toIndex = this.FindAngleIndex(to, from);

        SpanRecord fromSpan = from.Ranges[fromIndex];
        SpanRecord toSpan = to.Ranges[toIndex];
        SpanRecord newFrom = new SpanRecord();
        SpanRecord newTo = new SpanRecord();
        newFrom.Event = from;
        newTo.Event = to;

        newFrom.Previous = fromSpan.Previous;
        newFrom.Previous.Next = newFrom;
        newTo.Next = toSpan.Next;
        newTo.Next.Previous = newTo;
        newFrom.Next = newTo;
        newTo.Previous = newFrom;

        fromSpan.Previous = toSpan;
        toSpan.Next = fromSpan;

        from.Children[fromIndex] = to;
        from.Ranges[from.Bits] = newFrom;
        to.Ranges[to.Bits] = newTo;
        from.Children[from.Bits++] = newFrom.Previous.Event;
        to.Children[to.Bits++] = from;

        triCandidates[chain] = fromSpan;
        triCandidates[newChain] = newFrom;

        return newChain;
    }

    /// <summary>
    /// Returns the child slot whose direction needs the smallest turn, in the positive
    /// cross-product sense, to reach the direction toward to. Example: from at the origin with
    /// children (1,0) and (0,1), and to at (1,1): (0,1) does not lie between (1,0) and (1,1), so
    /// slot 0 wins.
    /// </summary>
    private uint FindAngleIndex(ScanEvent from, ScanEvent to)
    {
        int dx = to.Point.X - from.Point.X;
        int dy = to.Point.Y - from.Point.Y;
        int bestX = from.Children[0].Point.X - from.Point.X;
        int bestY = from.Children[0].Point.Y - from.Point.Y;
        uint best = 0;

        for (uint i = 1; i < from.Bits; i++)
        {
            int x = from.Children[i].Point.X - from.Point.X;
            int y = from.Children[i].Point.Y - from.Point.Y;
            if (IsOnLeftSide(x, y, bestX, bestY, dx, dy))
            {
                bestX = x;
                bestY = y;
                best = i;
            }
        }

        return best;
    }

    /// <summary>
    /// Products are taken in long. The result is positive when the second vector turns
    /// counterclockwise from the first; for example, (1,0) and (0,1) give 1.
    /// </summary>
    internal static long Cross2D(int x1, int y1, int x2, int y2)
    {
        return (long)x1 * y2 - (long)y1 * x2;
    }

    /// <summary>
    /// Cross product of a and b, both measured from origin.
    /// </summary>
    internal static long Cross2DAt(GridPoint a, GridPoint origin, GridPoint b)
    {
        int x1 = a.X - origin.X;
        int y1 = a.Y - origin.Y;
        int x2 = b.X - origin.X;
        int y2 = b.Y - origin.Y;
        return Cross2D(x1, y1, x2, y2);
    }

    /// <summary>
    /// True when (x, y) is at or past best and strictly before (dx, dy) in turning order. When the
    /// turn from best to d is at most half a circle, (x, y) must lie inside it; when the turn is
    /// reflex, it is enough to satisfy either test.
    /// </summary>
    internal static bool IsOnLeftSide(int x, int y, int bestX, int bestY, int dx, int dy)
    {
        if (Cross2D(bestX, bestY, dx, dy) >= 0)
        {
            return Cross2D(bestX, bestY, x, y) >= 0 && Cross2D(x, y, dx, dy) > 0;
        }

        return Cross2D(bestX, bestY, x, y) >= 0 || Cross2D(x, y, dx, dy) > 0;
    }

    /// <summary>
    /// Handles a region with two neighbours, first and second, at one end and a single neighbour at
    /// the other; downward means the pair is Upper and Lower. p1 equals p2 when the region's point
    /// at the single end is the far endpoint of its StartEvent segment, and that choice selects the
    /// diagonal's two vertices. The entry side and the neighbour the walk came from then set the
    /// argument order and which neighbours stay on chain.
    /// </summary>
    private void TraverseTwoSides(uint chain, VertexRing region, VertexRing from, Side side,
                                  VertexRing first, VertexRing second, VertexRing single, VertexRing unused,
                                  bool downward, GridPoint p1, GridPoint p2)
    {
        Side near, far;
        if (downward)
        {
            near = Side.Upper;
            far = Side.Lower;
        }
        else
        {
            near = Side.Lower;
            far = Side.Upper;
        }

        if (p1.Equals(p2))
        {
            ScanEvent diagonalStart, diagonalEnd;
            if (downward)
            {
                diagonalStart = region.Upper.EndEvent;
                diagonalEnd = region.StartEvent.GetNext();
            }
            else
            {
                diagonalStart = region.StartEvent;
                diagonalEnd = region.Successor.StartEvent;
            }

            if (side == near && first == from)
            {
                uint newChain = this.AddDiagonal(chain, diagonalEnd, diagonalStart);
                this.Traverse(chain, first, region, far);
                this.Traverse(newChain, single, region, near);
                this.Traverse(newChain, second, region, far);
                return;
            }

            uint otherChain = this.AddDiagonal(chain, diagonalStart, diagonalEnd);
            this.Traverse(chain, second, region, far);
            this.Traverse(chain, single, region, near);
            this.Traverse(otherChain, first, region, far);
            return;
        }

        ScanEvent startEvent, endEvent;
        if (downward)
        {
            startEvent = region.EndEvent;
            endEvent = region.Upper.EndEvent;
        }
        else
        {
            startEvent = region.Successor.StartEvent;
            endEvent = region.EndEvent.GetNext();
        }

        if (side == near && second == from)
        {
            uint newChain = this.AddDiagonal(chain, endEvent, startEvent);
            this.Traverse(chain, second, region, far);
            this.Traverse(newChain, single, region, near);
            this.Traverse(newChain, first, region, far);
            return;
        }

        uint nextChain = this.AddDiagonal(chain, startEvent, endEvent);
        this.Traverse(chain, first, region, far);
        this.Traverse(chain, single, region, near);
        this.Traverse(nextChain, second, region, far);
    }

    /// <summary>
    /// Adds the diagonal between the region's top and bottom points and continues above and below
    /// on different chains; arriving from the upper side reverses the argument order.
    /// </summary>
    private void TraverseWithDiagonal(VertexRing region, uint chain, ScanEvent diagonalStart, ScanEvent diagonalEnd, Side side)
    {
        if (side == Side.Upper)
        {
            uint newChain = this.AddDiagonal(chain, diagonalEnd, diagonalStart);
            this.Traverse(chain, region.Upper, region, Side.Lower);
            this.Traverse(newChain, region.Previous, region, Side.Upper);
            return;
        }

        uint otherChain = this.AddDiagonal(chain, diagonalStart, diagonalEnd);
        this.Traverse(chain, region.Previous, region, Side.Upper);
        this.Traverse(otherChain, region.Upper, region, Side.Lower);
    }

    /// <summary>
    /// Walks each chain's ring along Previous until the starting vertex returns, marking spans and
    /// tracking the greatest span (top) and the least point. Reaching a span already marked means
    /// an earlier chain index covered this ring, so it is skipped. A ring of three spans becomes
    /// one triangle directly. Larger rings go to TriangulateMonotonePolygon, which starts at top or
    /// at top.Next depending on whether top's Previous neighbour holds the least point.
    /// </summary>
    private void TriangulateMonotonePolygons()
    {
        for (uint i = 0; i < triCandidatesCount; i++)
        {
            SpanRecord top = triCandidates[i];
            ScanEvent first = top.Event;
            bool visited = false;

            GridPoint min;
            GridPoint max = min = first.Point;

            top.IsMarked = true;

            uint count = 1;

            SpanRecord end = top.Previous;
            while (end.Event != first)
            {
                ScanEvent vertex = end.Event;
                if (end.IsMarked)
                {
                    visited = true;
                    break;
                }

                end.IsMarked = true;
                if (GridPoint.Compare(vertex.Point, max) > 0)
                {
                    max = vertex.Point;
                    top = end;
                }
                if (GridPoint.Compare(vertex.Point, min) < 0)
                    min = vertex.Point;
                end = end.Previous;
                count++;
            }
            if (!visited)
            {
                if (count == 3)
                    AddTriangle(end.Event, end.Previous.Event, end.Next.Event);
                else
                    TriangulateMonotonePolygon(top, top.Previous.Event.Point.Equals(min) ? Direction.Previous : Direction.Next);
            }
        }
    }

    /// <summary>
    /// Walks along Previous from the vertex after stop, keeping a stack. When the top two stacked
    /// vertices and next make a negative cross product at the top vertex, that triangle is emitted
    /// and the top is popped; otherwise next is pushed. Example with four vertices s, p, q, r and a
    /// negative turn at q: (p, q, r) is emitted, r is pushed, and the final triangle is (p, r, s).
    /// </summary>
    private void TriangulateMonotonePolygon(SpanRecord top, Direction direction)
    {
        SpanRecord span = (direction == Direction.Next) ? top.Next : top;
        ScanEvent stop = span.Event;

        span = span.Previous;
        stack[0] = span.Event;
        span = span.Previous;
        stack[1] = span.Event;

        SpanRecord cursor = span.Previous;
        ScanEvent next = cursor.Event;

        uint stackTop = 1;

        while (next != stop || stackTop > 1)
        {
            if (stackTop > 0)
            {
                ScanEvent below = stack[stackTop - 1];
                ScanEvent last = stack[stackTop];

                if (Cross2DAt(below.Point, last.Point, next.Point) < 0)
                {
                    AddTriangle(below, last, next);
                    stackTop--;
                }
                else
                {
                    stack[++stackTop] = next;
                    cursor = cursor.Previous;
                    next = cursor.Event;
                }
            }
            else
            {
                stack[++stackTop] = next;
                cursor = cursor.Previous;
                next = cursor.Event;
            }
        }

        AddTriangle(stack[stackTop - 1], stack[stackTop], next);
    }

    /// <summary>
    /// Divides a crossed region's two upper neighbours: Upper stays with current and Lower moves to
    /// right. A region parked in pending sat next to the crossed one. With Primary it becomes
    /// right's Lower; with Secondary it becomes current's Upper and pushes the old Upper into
    /// Lower. Every moved neighbour's Previous is pointed back at its new region, and pending is
    /// cleared.
    /// </summary>
    private static void FixNodes(VertexRing current,
                                 VertexRing right,
                                 ref VertexRing pending,
                                 LinkType linkType)
    {
        if (pending != null)
        {
            if (linkType == LinkType.Primary)
            {
                right.Upper = current.Lower;
                current.Lower = null;
                right.Lower = pending;
                current.Upper.Previous = current;
                right.Upper.Previous = right.Lower.Previous = right;
            }
            else
            {
                right.Lower = null;
                right.Upper = current.Lower;
                current.Lower = current.Upper;
                current.Upper = pending;
                current.Upper.Previous = current.Lower.Previous = current;
                right.Upper.Previous = right;
            }
            pending = null;
            return;
        }

        right.Upper = current.Lower;
        current.Lower = right.Lower = null;
        right.Upper.Previous = right;
    }

    /// <summary>
    /// Used when the first crossed region has a single upper neighbour. If current's StartEvent
    /// segment ends at point, above links to right and current loses its upper link. If the
    /// EndEvent segment ends there, right loses its upper link instead. Otherwise above, linked to
    /// current as Previous, also takes right as Successor. Any other arrangement throws.
    /// </summary>
    private static void FixUpperNeighbor(VertexRing current, VertexRing right, GridPoint point)
    {
        VertexRing above = current.Upper;

        if (above.Previous == current)
        {
            if (HasEndpoint(current.StartEvent, point))
            {
                above.Previous = right;
                current.Upper = null;
                return;
            }
            if (HasEndpoint(current.EndEvent, point))
            {
                above.Previous = current;
                right.Upper = null;
                return;
            }
            above.Successor = right;
            return;
        }

        if (above.Successor == current)
        {
            if (HasEndpoint(current.StartEvent, point))
            {
                above.Successor = right;
                current.Upper = null;
                return;
            }
            if (HasEndpoint(current.EndEvent, point))
            {
                above.Successor = current;
                right.Upper = null;
                return;
            }
            throw new InternalErrorException();
        }

        throw new InternalErrorException();
    }

    /// <summary>
    /// The single lower neighbour gets current and right as its Upper and Lower and is returned as
    /// the next region to split. If it already had two upper neighbours, the one that was not
    /// current goes into pending, with its side recorded in linkType.
    /// </summary>
    private static VertexRing FixLowerNeighbors(VertexRing current, VertexRing right,
                                                ref VertexRing pending, ref LinkType linkType)
    {
        VertexRing below = current.Previous;

        if (below.Upper != null && below.Lower != null)
        {
            if (below.Upper == current)
            {
                pending = current.Previous.Lower;
                linkType = LinkType.Primary;
            }
            else
            {
                pending = current.Previous.Upper;
                linkType = LinkType.Secondary;
            }
        }

        below.Upper = current;
        below.Lower = right;
        return below;
    }

    /// <summary>
    /// With two lower neighbours, the side of the region's bottom point relative to the line start
    /// → end picks the one the segment continues into; a collinear bottom point defers to its next
    /// vertex. On a positive side, leftBelow takes right as Lower, rightBelow takes right as Upper,
    /// and the walk continues in leftBelow. Otherwise right links only to rightBelow, which is
    /// returned.
    /// </summary>
    private static VertexRing SplitLowerNeighbors(VertexRing current, VertexRing right,
                                                  GridPoint start, GridPoint end)
    {
        VertexRing leftBelow = current.Previous;
        VertexRing rightBelow = current.Successor;
        long dx = end.X - start.X;
        long dy = end.Y - start.Y;

        ScanEvent bottom = current.FromEvent;
        long side = (bottom.Point.Y - start.Y) * dx - (bottom.Point.X - start.X) * dy;
        if (side == 0)
        {
            bottom = bottom.GetNext();
            side = (bottom.Point.Y - start.Y) * dx - (bottom.Point.X - start.X) * dy;
        }

        if (side > 0)
        {
            leftBelow.Lower = rightBelow.Upper = right;
            current.Successor = null;
            return leftBelow;
        }

        rightBelow.Lower = right;
        right.Previous = rightBelow;
        right.Successor = null;
        return rightBelow;
    }

    /// <summary>
    /// Mirror of FixUpperNeighbor for the last crossed region and its single lower neighbour, using
    /// that neighbour's Upper and Lower links.
    /// </summary>
    private static void FixLowerNeighbor(VertexRing current, VertexRing right, GridPoint point)
    {
        VertexRing below = current.Previous;

        if (below.Upper == current)
        {
            if (HasEndpoint(current.StartEvent, point))
            {
                below.Upper = right;
                current.Previous = null;
                return;
            }
            if (HasEndpoint(current.EndEvent, point))
            {
                below.Upper = current;
                right.Previous = null;
                return;
            }
            below.Lower = right;
            return;
        }

        if (below.Lower == current)
        {
            if (HasEndpoint(current.StartEvent, point))
            {
                below.Lower = right;
                current.Previous = null;
                return;
            }
            if (HasEndpoint(current.EndEvent, point))
            {
                below.Lower = current;
                right.Previous = null;
                return;
            }
            throw new InternalErrorException();
        }

        throw new InternalErrorException();
    }

    #endregion Monotone Polygon Methods

    private enum Direction
    {
        Previous = 0,
        Next = 1,
    }

    private enum LinkType
    {
        Primary = 0,
        Secondary = 1,
    }

    private enum Side
    {
        Upper = 0,
        Lower = 1,
    }
}
