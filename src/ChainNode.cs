/*
 * Keeps a sweep event with a subject flag, a stage Kind and two entry points, Upper and Lower,
 * into a circular list of EdgeNode entries around the event's point. BuildEdgeRing sorts that
 * list, relinks it in sorted order and pushes one entry onto a singly linked list that the caller
 * owns. It also moves the Kind of events in runs of overlapping edges from Stage.Sixth to
 * Stage.Fifth. Next and Previous cast the base class's neighbour events back to ChainNode.
 */
using System;
using System.Collections.Generic;

class ChainNode : SweepEvent
{
    public readonly bool IsSubject;
    public bool visited;
    public Stage Kind;
    public EdgeNode Upper;
    public EdgeNode Lower;

    internal ChainNode Owner;
    internal ChainNode Peer;

    public ChainNode() : base(0, 0, null)
    {
        this.Owner = this.Peer = this;
    }

    public ChainNode(int x, int y,
                    object data, bool isSubject)
        : base(x, y, data)
    {
        this.IsSubject = isSubject;
        visited = false;
        // Events start at Sixth; BuildEdgeRing may lower them to Fifth.
        this.Kind = Stage.Sixth;
    }

    /// <summary>
    /// Returns false when there are no entries, or when Upper and Lower form a two-entry ring,
    /// which is then cleared. Returns true at once if start is already done. ring is scratch space:
    /// entries are appended, sorted with start as the comparer and cleared at the end, so it must
    /// arrive empty.
    /// </summary>
    public bool BuildEdgeRing(List<EdgeNode> ring, ref EdgeNode edges)
    {
        if (this.Upper == null && this.Lower == null)
            return false;

        EdgeNode start;

        if (this.Upper == null)
            start = this.Lower;
        else if (this.Lower == null)
            start = this.Upper;
        else
        {
            if (this.Lower.NextEdge == this.Upper
                && this.Lower.PrevEdge == this.Upper)
            {
                this.Lower = this.Upper = null;

                return false;
            }
            start = this.Upper;
        }

        if (start.IsDone())
            return true;

        // Refer to ring
        EdgeNode cycle = start;
        SweepEvent otherEnd;

        do
        {
            if (cycle.IsLeft())
                otherEnd = cycle.Edge.Previous();
            else
                otherEnd = cycle.Edge.Next();

            // Each vector runs from this point to the far end of the entry's edge: the previous
            // event for a left edge, the next one otherwise.
            cycle.Vector.SetFromPoints(Point, otherEnd.Point);
            cycle.SetSubject(cycle.Edge.IsSubject);

            ring.Add(cycle);
            cycle = cycle.NextEdge;
        } while (cycle != start);

        ring.Sort(start);

        start = ring[0];

        (start.NextEdge = start.PrevEdge = start).MarkDone();

        EdgeNode first = start;
        EdgeNode head = null;

        // Each later entry goes in just before start, at the tail, so the circle follows the
        // sorted order. head becomes the first entry whose direction differs from ring[0].
        for (int i = 1; i < ring.Count; i++)
        {
            EdgeNode current = ring[i];
            current.PrevEdge = start.PrevEdge;
            current.PrevEdge.NextEdge = current;
            current.NextEdge = start;
            start.PrevEdge = current;
            current.MarkDone();

            if (head == null && !first.Vector.IsSameDirection(current.Vector))
                head = current;
        }

        head.NextNode = edges;
        edges = head;

        EdgeNode runStart = null;
        int runLength = 0;
        int leftCount = 0;
        EdgeNode edge = head;

        // A run is a stretch of consecutive entries with the same subject flag and direction, and
        // it can only start at a left edge. Every event that ResolveEdge returns for the run
        // becomes Fifth. The first event gets Sixth back if left edges outnumber right ones, and
        // the last event gets it back if right edges outnumber left ones. Example: left, left,
        // right gives 2 > 1, so the first event stays Sixth.
        do
        {
            EdgeNode next = edge.NextEdge;
            bool same = edge.Edge.IsSubject == next.Edge.IsSubject && edge.Vector.IsSameDirection(next.Vector);

            if (same && runStart == null && edge.IsLeft())
                runStart = edge;

            if (runStart != null)
            {
                edge.ResolveEdge().Kind = Stage.Fifth;
                runLength++;
                if (edge.IsLeft())
                    leftCount++;

                if (!same)
                {
                    EdgeNode runEnd = edge;
                    int rightCount = runLength - leftCount;
                    if (leftCount > rightCount)
                        runStart.ResolveEdge().Kind = Stage.Sixth;
                    else if (leftCount < rightCount)
                        runEnd.ResolveEdge().Kind = Stage.Sixth;

                    runStart = null;
                    runLength = 0;
                    leftCount = 0;
                }
            }

            edge = next;
        } while (edge != head);

        ring.Clear();

        return true;
    }

    public ChainNode Next()
    {
        return (ChainNode)NextEvent;
    }

    public ChainNode Previous()
    {
        return (ChainNode)PreviousEvent;
    }
}
