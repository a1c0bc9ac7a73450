/*
 * Finds where integer line segments cross with a left-to-right sweep, and gives each segment a
 * vertex at every grid point it passes. All AddSegment calls must come before Run: they push
 * unsorted insert and remove events, the first Peek sorts the queue once, and only intersection
 * events pushed later are placed in sorted position. Run handles events grouped by rounded x. It
 * keeps the active segments in increasing y and schedules intersections between new neighbours
 * that converge. After each group, the group's points go into a sorted y list, and each segment
 * covering one of them within the column around x gets a vertex there through the CreateNode and
 * InitializeNode hooks.
 */
using System;
using System.Collections.Generic;
using System.Collections;


internal abstract class IntersectionSweep
{
    /// <summary>
    /// Sequence source for every event; it is the last tie-break in CompareTo, so no two events
    /// compare equal.
    /// </summary>
    private int nextEventId;
    private IntersectionSweep.EventQueue queue;
    /// <summary>
    /// Active segments, ordered by increasing y at the sweep position from First up to the
    /// sentinel.
    /// </summary>
    private IntersectionSweep.SegmentList activeSegments;
    /// <summary>
    /// Changes the active list for one event and tests only pairs that have just become adjacent,
    /// since only neighbours can meet next.
    /// </summary>
    private void ProcessEvent(IntersectionSweep.SweepEvent sweepEvent)
    {
        switch (sweepEvent.Kind())
        {
            case IntersectionSweep.SweepEvent.EventKind.Remove:
                {
                    IntersectionSweep.Segment next = sweepEvent.Segment().Next;
                    IntersectionSweep.Segment previous = sweepEvent.Segment().Previous;
                    this.activeSegments.RemoveSegment(sweepEvent.Segment());
                    // The removed segment's two former neighbours are now adjacent and may
                    // converge.
                    this.CheckIntersection(previous, next);
                    break;
                }
            case IntersectionSweep.SweepEvent.EventKind.Intersection:
                {
                    // Skips the event unless the pair is still adjacent in this order; once
                    // another segment has come between them, or they were already swapped, it does
                    // nothing.
                    if (sweepEvent.PrimarySegment().Next != sweepEvent.SecondarySegment())
                    {
                        return;
                    }
                    IntersectionSweep.Segment lower = sweepEvent.PrimarySegment();
                    IntersectionSweep.Segment upper = sweepEvent.SecondarySegment();
                    // Moves the second segment in front of the first, because past the crossing
                    // their y order is reversed; InsertBefore goes through LinkAfter, which links
                    // in front of the given position.
                    this.activeSegments.RemoveSegment(upper);
                    this.activeSegments.InsertBefore(lower, upper);
                    // Each swapped segment now has one new outer neighbour, and these are the only
                    // new adjacencies.
                    this.CheckIntersection(upper.Previous, upper);
                    this.CheckIntersection(lower, lower.Next);
                    break;
                }
            case IntersectionSweep.SweepEvent.EventKind.Insert3:
                {
                    // Only the two new adjacent pairs can produce the next crossing for this
                    // segment.
                    this.InsertSegment(sweepEvent.EventSegment());
                    this.CheckIntersection(sweepEvent.EventSegment(), sweepEvent.EventSegment().Next);
                    this.CheckIntersection(sweepEvent.EventSegment().Previous, sweepEvent.EventSegment());
                    break;
                }
        }
    }
    /// <summary>
    /// The sentinel checks keep the list head, which has no endpoints, out of the geometry. Events
    /// go in at their sorted spot because Peek has already sorted the queue.
    /// </summary>
    private void CheckIntersection(IntersectionSweep.Segment first, IntersectionSweep.Segment second)
    {
        int x;
        sbyte xRounding;
        int y;
        sbyte yRounding;
        if (second != first && second != this.activeSegments.Sentinel() && first != this.activeSegments.Sentinel() && IntersectionSweep.Segment.Intersect(first, second, out x, out xRounding, out y, out yRounding))
        {
            int id = this.nextEventId++;
            IntersectionSweep.SweepEvent intersection = IntersectionSweep.SweepEvent.CreateIntersection(id, x, xRounding, y, yRounding, first, second);
            this.queue.Push(intersection, true);
        }
    }
    /// <summary>
    /// leftY and rightY are the segment's rounded y at x−½ and x+½, or its endpoint y where it ends
    /// at x; every batch key between them gets AddCrossing. Keys are ascending, so a falling span
    /// walks back from Last and a rising one walks forward from First. For (0,4)–(4,0) at x=2,
    /// leftY is 2.5 rounded to 3 and rightY is 1.5 rounded to 2, so keys 3 then 2 are taken.
    /// </summary>
    private void CollectCrossings(IntersectionSweep.HeadNode crossings, IntersectionSweep.Segment segment, int x)
    {
        int leftY, rightY;
        segment.GetXRange(x, out leftY, out rightY);
        if (leftY > rightY)
        {
            IntersectionSweep.Node node = crossings.Last();
            while (node.Key > leftY)
            {
                node = node.Previous;
                if (node == crossings.Sentinel())
                {
                    return;
                }
            }
            while (node.Key >= rightY && node.Key <= leftY)
            {
                this.AddCrossing(segment, node, x);
                node = node.Previous;
                if (node == crossings.Sentinel())
                {
                    return;
                }
            }
            return;
        }
        if (leftY < rightY)
        {
            IntersectionSweep.Node node = crossings.First();
            while (node.Key < leftY)
            {
                node = node.Next;
                if (node == crossings.Head())
                {
                    return;
                }
            }
            while (node.Key >= leftY && node.Key <= rightY)
            {
                this.AddCrossing(segment, node, x);
                node = node.Next;
                if (node == crossings.Head())
                {
                    return;
                }
            }
            return;
        }
        // Flat span: only a key exactly equal to leftY qualifies.
        IntersectionSweep.Node current = crossings.First();
        while (current.Key < leftY)
        {
            current = current.Next;
            if (current == crossings.Head())
            {
                return;
            }
        }
        if (current.Key == leftY)
        {
            this.AddCrossing(segment, current, x);
        }
    }
    /// <summary>
    /// An endpoint already at (x, node.Key) is reused. Otherwise CreateNode makes a vertex there
    /// from the left end, and it is linked after an anchor: RightEnd.PreviousEvent when IsOrdered,
    /// else RightEnd, which is then the caller's start. node.Value is shared by every segment
    /// meeting this point in the batch.
    /// </summary>
    private void AddCrossing(IntersectionSweep.Segment segment, IntersectionSweep.Node node, int x)
    {
        int y = node.Key;
        global::SweepEvent vertex;
        if (segment.StartX() == x && segment.StartY() == y)
        {
            vertex = segment.LeftEnd;
        }
        else if (segment.EndX() == x && segment.EndY() == y)
        {
            vertex = segment.RightEnd;
        }
        else
        {
            global::SweepEvent anchor = segment.IsOrdered ? segment.RightEnd.PreviousEvent : segment.RightEnd;
            vertex = this.CreateNode(x, y, segment.LeftEnd);
            vertex.InsertAfter(anchor);
        }
        this.InitializeNode(vertex, ref node.Value);
    }
    /// <summary>
    /// Walks from the low-y end past each segment that IsBelow reports, and links the new one
    /// before the first that fails, or before the sentinel; in an empty list it becomes the only
    /// entry.
    /// </summary>
    private void InsertSegment(IntersectionSweep.Segment segment)
    {
        IntersectionSweep.Segment current = this.activeSegments.First();
        IntersectionSweep.Segment sentinel = this.activeSegments.Sentinel();
        while (current != sentinel && segment.IsBelow(current))
        {
            current = current.Next;
        }
        this.activeSegments.InsertBefore(current, segment);
    }
    public IntersectionSweep()
    {
        this.queue = new IntersectionSweep.EventQueue();
        this.activeSegments = new IntersectionSweep.SegmentList();
    }
    /// <summary>
    /// Endpoints may come in either order, since Segment sorts them. The insert gets the lower
    /// sequence number of the two.
    /// </summary>
    public void AddSegment(global::SweepEvent start, global::SweepEvent end)
    {
        IntersectionSweep.Segment segment = new IntersectionSweep.Segment(start, end);
        int insertId = this.nextEventId++;
        IntersectionSweep.SweepEvent sweepEvent = IntersectionSweep.SweepEvent.CreateInsert(insertId, segment);
        this.queue.Push(sweepEvent, false);
        int removeId = this.nextEventId++;
        sweepEvent = IntersectionSweep.SweepEvent.CreateRemove(removeId, segment);
        this.queue.Push(sweepEvent, false);
    }
    /// <summary>
    /// The snapshot of the active list is taken before the batch is processed, so segments removed
    /// at x still receive their right end. Segments inserted at x are missing from the snapshot and
    /// are covered by the loop over Insert3 events. A vertical segment is inserted and removed in
    /// the same batch, so it is reached only through that loop.
    /// </summary>
    public void Run()
    {
        IntersectionSweep.HeadNode crossings = new IntersectionSweep.HeadNode();
        IntersectionSweep.EventBuffer batch = new IntersectionSweep.EventBuffer();
        IntersectionSweep.SegmentBuffer active = new IntersectionSweep.SegmentBuffer();
        while (!this.queue.IsEmpty())
        {
            IntersectionSweep.Segment sentinel = this.activeSegments.Sentinel();
            IntersectionSweep.Segment current;
            for (current = this.activeSegments.First(); current != sentinel; current = current.Next)
            {
                active.Append(current);
            }
            IntersectionSweep.SweepEvent sweepEvent = this.queue.Peek();
            this.queue.Pop();
            batch.Append(sweepEvent);
            this.ProcessEvent(sweepEvent);
            // Intersections pushed while processing this batch with the same rounded X join it.
            while (!this.queue.IsEmpty() && this.queue.Peek().X() == sweepEvent.X())
            {
                sweepEvent = this.queue.Peek();
                this.queue.Pop();
                batch.Append(sweepEvent);
                this.ProcessEvent(sweepEvent);
            }

            foreach (IntersectionSweep.SweepEvent item in batch)
            {
                // Duplicate y values collapse into one node, so one point has one shared Value
                // slot.
                crossings.Insert(item.Y());
            }
            int x = batch[0].X();
            foreach (IntersectionSweep.Segment segment in active)
            {
                this.CollectCrossings(crossings, segment, x);
            }
            for (int i = 0; i < batch.Count; i++)
            {
                IntersectionSweep.SweepEvent item = batch[i];
                if (item.Kind() == IntersectionSweep.SweepEvent.EventKind.Insert3)
                {
                    this.CollectCrossings(crossings, item.EventSegment(), x);
                }
            }
            // Dropping the crossing nodes also drops every Value slot, so the next x starts with
            // null heads.
            crossings.Reset();
            batch.Reset();
            active.Reset();
        }
    }
    /// <summary>
    /// Must return a new vertex at (x, y) for a split of the segment whose left end is source;
    /// AddCrossing links it into place.
    /// </summary>
    protected abstract global::SweepEvent CreateNode(int x, int y, global::SweepEvent source);
    /// <summary>
    /// Called for each segment meeting a point; head is that point's shared slot, null for the
    /// first call.
    /// </summary>
    protected abstract void InitializeNode(global::SweepEvent vertex, ref object head);
    /// <summary>
    /// LeftEnd is the lexicographically smaller end (x, then y), so x never decreases from start to
    /// end in the tests below. IsOrdered records whether the caller's start was already the left
    /// end. For start (3,1) and end (3,0), x ties and 1 &gt; 0, so IsOrdered is false and (3,0) is
    /// LeftEnd.
    /// </summary>
    protected class Segment
    {
        public global::SweepEvent LeftEnd;
        public global::SweepEvent RightEnd;
        public IntersectionSweep.Segment Previous;
        public IntersectionSweep.Segment Next;
        public bool IsOrdered;
        protected Segment()
        {
        }
        public Segment(global::SweepEvent start, global::SweepEvent end)
        {
            this.Previous = (this.Next = null);
            this.IsOrdered = (start.XCoordinate() < end.XCoordinate() || (start.XCoordinate() == end.XCoordinate() && start.YCoordinate() < end.YCoordinate()));
            if (this.IsOrdered)
            {
                this.LeftEnd = start;
                this.RightEnd = end;
                return;
            }
            this.RightEnd = start;
            this.LeftEnd = end;
        }
        public void LinkAfter(IntersectionSweep.Segment other)
        {
            this.Previous = other.Previous;
            this.Previous.Next = this;
            this.Next = other;
            other.Previous = this;
        }
        /// <summary>
        /// The segment's own Previous and Next stay set.
        /// </summary>
        public void Unlink()
        {
            this.Next.Previous = this.Previous;
            this.Previous.Next = this.Next;
        }
        public int StartX()
        {
            return this.LeftEnd.XCoordinate();
        }
        public int StartY()
        {
            return this.LeftEnd.YCoordinate();
        }
        public int EndX()
        {
            return this.RightEnd.XCoordinate();
        }
        public int EndY()
        {
            return this.RightEnd.YCoordinate();
        }
        /// <summary>
        /// True when this segment's left end is strictly above the other's line at that x, or on it
        /// with a greater slope so that it rises above just to the right. Scaling by dx, positive
        /// here, replaces division. For other (0,0)–(4,4) and this starting at (2,3): lineY=8 and
        /// difference=4·3−8=4, so true. A vertical other is compared against its top end.
        /// </summary>
        public bool IsBelow(IntersectionSweep.Segment other)
        {
            int otherStartX = other.StartX();
            long dx = (long)other.EndX() - (long)otherStartX;
            if (dx != 0L)
            {
                int otherStartY = other.StartY();
                long lineY = dx * otherStartY + ((long)other.EndY() - otherStartY) * ((long)this.StartX() - otherStartX);
                long difference = dx * this.StartY() - lineY;
                if (difference > 0L)
                {
                    return true;
                }
                if (difference < 0L)
                {
                    return false;
                }
                return this.HasGreaterSlope(other);
            }
            else
            {
                return this.StartY() >= other.EndY();
            }
        }
        /// <summary>
        /// Doubling x keeps the half steps integral. Endpoint values are taken directly when the
        /// segment starts or ends at x. This also keeps vertical segments out of YAtDoubledX, whose
        /// denominator 2(x2−x1) would be zero.
        /// </summary>
        public void GetXRange(int x, out int leftY, out int rightY)
        {
            if (this.StartX() == x)
            {
                leftY = this.StartY();
            }
            else
            {
                leftY = this.YAtDoubledX((long)x * 2L - 1L);
            }
            if (this.EndX() == x)
            {
                rightY = this.EndY();
                return;
            }
            rightY = this.YAtDoubledX((long)x * 2L + 1L);
        }
        /// <summary>
        /// Only a pair where first has the strictly greater slope is tested, so with first below
        /// second only converging pairs yield events; others return false with zeroed outputs. For
        /// (0,0)–(4,4) and (0,4)–(4,0), the exact point is 64/32, 64/32, giving (2,2) with both
        /// roundings 0.
        /// </summary>
        public static bool Intersect(IntersectionSweep.Segment first, IntersectionSweep.Segment second, out int x, out sbyte xRounding, out int y, out sbyte yRounding)
        {
            long xNumerator;
            long xDenominator;
            long yNumerator;
            long yDenominator;
            if (first.HasGreaterSlope(second) && IntersectionSweep.Segment.ComputeIntersection(first.StartX(), first.StartY(), first.EndX(), first.EndY(), second.StartX(), second.StartY(), second.EndX(), second.EndY(), out xNumerator, out xDenominator, out yNumerator, out yDenominator))
            {
                IntersectionSweep.Segment.RoundDivide(xNumerator, xDenominator, out x, out xRounding);
                IntersectionSweep.Segment.RoundDivide(yNumerator, yDenominator, out y, out yRounding);
                return true;
            }
            x = (y = 0);
            yRounding = (xRounding = 0);
            return false;
        }
        /// <summary>
        /// Compares dy/dx of both segments by cross-multiplying. Both dx are non-negative, so the
        /// sign holds, and a rising vertical segment counts as steeper than any non-vertical one.
        /// </summary>
        private bool HasGreaterSlope(IntersectionSweep.Segment other)
        {
            long ownRise = ((long)this.EndY() - this.StartY()) * ((long)other.EndX() - other.StartX());
            long otherRise = ((long)this.EndX() - this.StartX()) * ((long)other.EndY() - other.StartY());
            long difference = ownRise - otherRise;
            return difference > 0L;
        }

        private int YAtDoubledX(long doubledX)
        {
            int x1 = this.StartX();
            int y1 = this.StartY();
            int x2 = this.EndX();
            int y2 = this.EndY();
            long denominator = (long)(x2 - x1) * 2L;
            long numerator = denominator * (long)y1 + (doubledX - 2L * x1) * (long)(y2 - y1);
            int y;
            sbyte rounding;
            IntersectionSweep.Segment.RoundDivide(numerator, denominator, out y, out rounding);
            return y;
        }
        /// <summary>
        /// Solves both lines over one denominator and flips signs so it is positive, as
        /// CompareFraction and RoundDivide assume; Intersect calls this only for non-parallel
        /// pairs, so it is not zero. The point counts only if it lies strictly after both left ends
        /// and before both right ends, lexicographically, so contacts at endpoints are left to
        /// Run's crossing pass.
        /// </summary>
        private static bool ComputeIntersection(int x1, int y1, int x2, int y2, int x3, int y3, int x4, int y4, out long xNumerator, out long xDenominator, out long yNumerator, out long yDenominator)
        {
            long dx2 = (long)x3 - (long)x4;
            long dy2 = (long)y3 - (long)y4;
            long offset = dx2 * (long)(y3 - y1) - dy2 * (long)(x3 - x1);
            int dx1 = x1 - x2;
            int dy1 = y1 - y2;
            long denominator = dy2 * dx1 - dx2 * dy1;
            if (denominator > 0L)
            {
                xDenominator = (yDenominator = denominator);
                xNumerator = denominator * x1 - offset * dx1;
                yNumerator = denominator * y1 - offset * dy1;
            }
            else
            {
                xDenominator = (yDenominator = -denominator);
                xNumerator = -denominator * x1 + offset * dx1;
                yNumerator = -denominator * y1 + offset * dy1;
            }
            return IntersectionSweep.Segment.IsBeforePoint(xNumerator, xDenominator, yNumerator, yDenominator, x2, y2) && IntersectionSweep.Segment.IsBeforePoint(xNumerator, xDenominator, yNumerator, yDenominator, x4, y4) && IntersectionSweep.Segment.IsAfterPoint(xNumerator, xDenominator, yNumerator, yDenominator, x1, y1) && IntersectionSweep.Segment.IsAfterPoint(xNumerator, xDenominator, yNumerator, yDenominator, x3, y3);
        }
        /// <summary>
        /// Strictly before (x, y) means a smaller x, or an equal x and a smaller y; IsAfterPoint is
        /// the mirror test.
        /// </summary>
        private static bool IsBeforePoint(long xNumerator, long xDenominator, long yNumerator, long yDenominator, int x, int y)
        {
            int comparison = IntersectionSweep.Segment.CompareFraction(xNumerator, xDenominator, x);
            if (comparison > 0)
            {
                return false;
            }
            if (comparison < 0)
            {
                return true;
            }
            return IntersectionSweep.Segment.CompareFraction(yNumerator, yDenominator, y) < 0;
        }

        private static bool IsAfterPoint(long xNumerator, long xDenominator, long yNumerator, long yDenominator, int x, int y)
        {
            int comparison = IntersectionSweep.Segment.CompareFraction(xNumerator, xDenominator, x);
            if (comparison > 0)
            {
                return true;
            }
            if (comparison < 0)
            {
                return false;
            }
            return IntersectionSweep.Segment.CompareFraction(yNumerator, yDenominator, y) > 0;
        }
        /// <summary>
        /// Compares numerator/denominator with value by cross-multiplying, valid only for a
        /// positive denominator.
        /// </summary>
        private static int CompareFraction(long numerator, long denominator, int value)
        {
            long scaled = denominator * (long)value;
            if (numerator < scaled)
            {
                return -1;
            }
            if (numerator > scaled)
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Rounds to nearest with halves going up (3.5→4, −3.5→−3) and sets rounding to the sign of
        /// exact minus quotient: 7/2 gives 4 and −1, 4/3 gives 1 and +1, 6/3 gives 2 and 0. C#
        /// division truncates toward zero, hence the separate negative branch.
        /// </summary>
        private static void RoundDivide(long numerator, long denominator, out int quotient, out sbyte rounding)
        {
            long remainder = numerator % denominator;
            quotient = (int)(numerator / denominator);
            if (numerator >= 0L)
            {
                if (2L * remainder >= denominator)
                {
                    quotient++;
                    rounding = -1;
                    return;
                }
                rounding = ((remainder != 0L) ? (sbyte)1 : (sbyte)0);
                return;
            }
            else
            {
                if (-2L * remainder > denominator)
                {
                    quotient--;
                    rounding = 1;
                    return;
                }
                rounding = ((remainder != 0L) ? (sbyte)(-1) : (sbyte)0);
                return;
            }
        }
        private static bool IsLess(int x1, int y1, int x2, int y2)
        {
            return x1 < x2 || (x1 == x2 && y1 < y2);
        }
    }
    protected class SegmentBuffer : List<IntersectionSweep.Segment>
    {
        public SegmentBuffer() : base(32)
        {
        }
        ~SegmentBuffer()
        {
            this.Clear();
        }
        public bool IsEmpty()
        {
            return this.Count == 0;
        }
        public void Reset()
        {
            this.Clear();
        }
        public void Append(IntersectionSweep.Segment segment)
        {
            this.Add(segment);
        }
    }
    /// <summary>
    /// The list object is its own sentinel, and an empty list points to itself both ways.
    /// </summary>
    protected class SegmentList : IntersectionSweep.Segment
    {
        public SegmentList()
        {
            this.Next = (this.Previous = this);
        }
        public IntersectionSweep.Segment Sentinel()
        {
            return this;
        }
        public IntersectionSweep.Segment First()
        {
            return this.Next;
        }

        public void InsertBefore(IntersectionSweep.Segment position, IntersectionSweep.Segment segment)
        {
            segment.LinkAfter(position);
        }
        public void RemoveSegment(IntersectionSweep.Segment segment)
        {
            segment.Unlink();
        }
    }
    protected class SweepEvent
    {
        /// <summary>
        /// At one exact point this numeric order runs removes, then intersections, then inserts.
        /// </summary>
        public enum EventKind
        {
            Remove,
            Intersection,
            Insert3
        }
        private int sequence = 0;
        private GridPoint point;
        private IntersectionSweep.Segment first;
        private IntersectionSweep.Segment second;
        private IntersectionSweep.SweepEvent.EventKind kind;
        private sbyte xRounding;
        private sbyte yRounding;
        public static IntersectionSweep.SweepEvent CreateInsert(int sequence, IntersectionSweep.Segment segment)
        {
            IntersectionSweep.SweepEvent sweepEvent = new IntersectionSweep.SweepEvent(sequence, IntersectionSweep.SweepEvent.EventKind.Insert3);
            sweepEvent.point.X = segment.StartX();
            sweepEvent.point.Y = segment.StartY();
            sweepEvent.first = segment;
            return sweepEvent;
        }
        public static IntersectionSweep.SweepEvent CreateRemove(int sequence, IntersectionSweep.Segment segment)
        {
            IntersectionSweep.SweepEvent sweepEvent = new IntersectionSweep.SweepEvent(sequence, IntersectionSweep.SweepEvent.EventKind.Remove);
            sweepEvent.point.X = segment.EndX();
            sweepEvent.point.Y = segment.EndY();
            sweepEvent.first = segment;
            sweepEvent.second = null;
            return sweepEvent;
        }
        public static IntersectionSweep.SweepEvent CreateIntersection(int sequence, int x, sbyte xRounding, int y, sbyte yRounding, IntersectionSweep.Segment first, IntersectionSweep.Segment second)
        {
            IntersectionSweep.SweepEvent sweepEvent = new IntersectionSweep.SweepEvent(sequence, IntersectionSweep.SweepEvent.EventKind.Intersection);
            sweepEvent.point.X = x;
            sweepEvent.xRounding = xRounding;
            sweepEvent.point.Y = y;
            sweepEvent.yRounding = yRounding;
            sweepEvent.first = first;
            sweepEvent.second = second;
            return sweepEvent;
        }
        protected SweepEvent(int sequence, IntersectionSweep.SweepEvent.EventKind kind)
        {
            this.kind = kind;
            this.sequence = sequence;
        }
        public IntersectionSweep.SweepEvent.EventKind Kind()
        {
            return this.kind;
        }
        public int X()
        {
            return this.point.X;
        }
        public int Y()
        {
            return this.point.Y;
        }
        public bool IsValid()
        {
            return this.point.IsValid();
        }
        public IntersectionSweep.Segment EventSegment()
        {
            return this.first;
        }
        public IntersectionSweep.Segment Segment()
        {
            return this.first;
        }
        public IntersectionSweep.Segment PrimarySegment()
        {
            return this.first;
        }
        public IntersectionSweep.Segment SecondarySegment()
        {
            return this.second;
        }
        /// <summary>
        /// An intersection whose exact x lies below its rounded x (xRounding −1) sorts ahead of
        /// exact events at that x; non-intersection events count as exact.
        /// </summary>
        public int CompareTo(IntersectionSweep.SweepEvent other)
        {
            if (this.X() != other.X())
            {
                return this.X() - other.X();
            }
            IntersectionSweep.SweepEvent.EventKind ownKind = this.kind;
            IntersectionSweep.SweepEvent.EventKind otherKind = other.kind;
            int ownXRounding;
            int ownYRounding;
            if (ownKind == IntersectionSweep.SweepEvent.EventKind.Intersection)
            {
                ownXRounding = this.xRounding;
                ownYRounding = this.yRounding;
            }
            else
            {
                ownXRounding = (ownYRounding = 0);
            }
            int otherXRounding;
            int otherYRounding;
            if (otherKind == IntersectionSweep.SweepEvent.EventKind.Intersection)
            {
                otherXRounding = other.xRounding;
                otherYRounding = other.yRounding;
            }
            else
            {
                otherXRounding = (otherYRounding = 0);
            }
            if (ownXRounding != otherXRounding)
            {
                return ownXRounding - otherXRounding;
            }
            if (this.Y() != other.Y())
            {
                return this.Y() - other.Y();
            }
            if (ownYRounding != otherYRounding)
            {
                return ownYRounding - otherYRounding;
            }
            if (ownKind != otherKind)
            {
                return (int)ownKind - (int)otherKind;
            }
            return this.sequence - other.sequence;
        }

    }
    protected class EventBuffer : List<IntersectionSweep.SweepEvent>
    {
        public EventBuffer()
        {
        }
        public bool IsEmpty()
        {
            return this.Count == 0;
        }
        public void Reset()
        {
            this.Clear();
        }
        public void Append(IntersectionSweep.SweepEvent sweepEvent)
        {
            this.Add(sweepEvent);
        }
    }
    /// <summary>
    /// Kept in descending order, so the smallest event sits at the end where Peek and Pop work; the
    /// comparer negates CompareTo for that.
    /// </summary>
    protected class EventQueue : IntersectionSweep.EventBuffer, IComparer<IntersectionSweep.SweepEvent>
    {
        private bool needsSort;
        public EventQueue()
        {
            this.needsSort = false;
        }
        public IntersectionSweep.SweepEvent Peek()
        {
            if (this.needsSort)
            {
                this.Sort(this);
                this.needsSort = false;
            }
            return this[this.Count - 1];
        }
        public void Pop()
        {
            this.RemoveAt(this.Count - 1);
        }
        /// <summary>
        /// The sorted insert scans from the end past entries not greater than the new one, which
        /// keeps the order only on an already sorted list.
        /// </summary>
        public void Push(IntersectionSweep.SweepEvent sweepEvent, bool keepSorted)
        {
            if (!keepSorted)
            {
                this.Add(sweepEvent);
                this.needsSort = true;
                return;
            }
            int i = this.Count - 1;
            while (i >= 0)
            {
                if (sweepEvent.CompareTo(this[i]) < 0)
                {
                    break;
                }
                i--;
            }
            i++;
            this.Insert(i, sweepEvent);
        }
        int IComparer<IntersectionSweep.SweepEvent>.Compare(IntersectionSweep.SweepEvent first, IntersectionSweep.SweepEvent second)
        {
            return -first.CompareTo(second);
        }
    }
    /// <summary>
    /// Entry of the per-batch y list; Value is the slot passed to InitializeNode for the point (x,
    /// Key).
    /// </summary>
    internal class Node
    {
        public int Key;
        public object Value;
        public IntersectionSweep.Node Previous;
        public IntersectionSweep.Node Next;
        public Node(int key)
        {
            this.Key = key;
        }
    }
    /// <summary>
    /// Ascending circular list of batch y values, whose head with key int.MinValue marks both ends.
    /// </summary>
    internal class HeadNode : IntersectionSweep.Node
    {
        public HeadNode() : base(int.MinValue)
        {
            this.Previous = (this.Next = this);
        }
        /// <summary>
        /// Breaks the ring at the last node, walks forward dropping each link, then closes the head
        /// on itself again.
        /// </summary>
        public void Reset()
        {
            this.Previous.Next = null;
            while (this.Next != null)
            {
                this.Next = this.Next.Next;
            }
            this.Next = (this.Previous = this);
        }
        public bool IsEmpty()
        {
            return this.Next == this && this.Previous == this;
        }
        public IntersectionSweep.Node Head()
        {
            return this;
        }
        public IntersectionSweep.Node First()
        {
            return this.Next;
        }
        public IntersectionSweep.Node Sentinel()
        {
            return this;
        }
        public IntersectionSweep.Node Last()
        {
            return this.Previous;
        }
        /// <summary>
        /// With keys 3 and 5, inserting 4 gives 3, 4, 5; inserting 5 again changes nothing.
        /// </summary>
        public void Insert(int key)
        {
            IntersectionSweep.Node current = this.Next;
            while (current != this)
            {
                if (current.Key == key)
                {
                    return;
                }
                if (current.Key > key)
                {
                    break;
                }
                current = current.Next;
            }
            IntersectionSweep.Node node = new IntersectionSweep.Node(key);
            node.Previous = current.Previous;
            node.Next = current;
            current.Previous.Next = node;
            current.Previous = node;
        }
    }
}
