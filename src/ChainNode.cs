using System;
using System.Collections.Generic;

class ChainNode : SweepEvent
{
    public readonly bool IsHole;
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
                    object d, bool m)
        : base(x, y, d)
    {
        this.IsHole = m;
        visited = false;
        this.Kind = Stage.Sixth;
    }

    public bool CollectRegion(List<EdgeNode> tri, ref EdgeNode acc)
    {
        if (this.Upper == null && this.Lower == null)
            return false;

        EdgeNode buf;

        if (this.Upper == null)
            buf = this.Lower;
        else if (this.Lower == null)
            buf = this.Upper;
        else
        {
            if (this.Lower.NextEdge == this.Upper
                && this.Lower.PrevEdge == this.Upper)
            {
                this.Lower = this.Upper = null;

                return false;
            }
            buf = this.Upper;
        }

        if (buf.IsDone())
            return true;

        // Refer to ring
        EdgeNode cycle = buf;
        SweepEvent p_Buffer_cycle;
        EdgeNode into;

        do
        {
            if (cycle.IsLeft())
                p_Buffer_cycle = cycle.Edge.End();
            else
                p_Buffer_cycle = cycle.Edge.Start();

            cycle.Vector.SetFromPoints(Point, p_Buffer_cycle.Point);
            cycle.SetFlip(cycle.Edge.IsHole);

            tri.Add(cycle);
            into = cycle.NextEdge;
            cycle = into;
        } while (into != buf);

        tri.Sort(buf);

        buf = tri[0];

        (buf.NextEdge = buf.PrevEdge = buf).MarkDone();

        EdgeNode back = buf;
        EdgeNode fail = null;

        for (int i = 1; i < tri.Count; i++)
        {
            EdgeNode tri_i = tri[i];
            tri_i.PrevEdge = buf.PrevEdge;
            tri_i.PrevEdge.NextEdge = tri_i;
            tri_i.NextEdge = buf;
            buf.PrevEdge = tri_i;
            tri_i.MarkDone();

            if (fail == null && !back.Vector.IsSameDirection(tri_i.Vector))
                fail = tri_i;
        }

        fail.NextNode = acc;
        acc = fail;

        EdgeNode runStart = null;
        int runLength = 0;
        int leftCount = 0;
        EdgeNode edge = fail;

        do
        {
            EdgeNode next = edge.NextEdge;
            bool same = edge.Edge.IsHole == next.Edge.IsHole && edge.Vector.IsSameDirection(next.Vector);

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
        } while (edge != fail);

        tri.Clear();

        return true;
    }

    public ChainNode Start()
    {
        return (ChainNode)NextEvent;
    }

    public ChainNode End()
    {
        return (ChainNode)PreviousEvent;
    }
}
