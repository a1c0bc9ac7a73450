/// <summary>
/// Runs the intersection sweep over a subject and a clip region. Compute adds every contour of the
/// subject and then of the clip, taking each chain node with its successor as one segment and
/// threading all contours through one shared previous reference. It returns each region's first
/// contour, null if there is none, and then runs the sweep. A split vertex is created with the
/// subject or clip side of the segment's left end. At each crossing point, a vertex without
/// EdgeNodes gets an upper and a lower one pointing back to it, both spliced into the circular list
/// whose head lives in the point's shared slot: lower just before the head, upper just before
/// lower.
/// </summary>
internal class SweepRunner : IntersectionSweep
{
    internal static void Compute(Region subject, Region clip, ref Contour subjectContour, ref Contour clipContour)
    {
        SweepRunner runner = new SweepRunner();
        Contour previous = null;
        subjectContour = runner.AddRegion(subject, ref previous);
        clipContour = runner.AddRegion(clip, ref previous);
        runner.Run();
    }
    private Contour AddRegion(Region region, ref Contour previous)
    {
        Contour first = null;
        foreach (Polygon polygon in region)
        {
            foreach (Contour contour in polygon)
            {
                if (first == null)
                {
                    first = contour;
                }
                contour.AppendContour(ref previous);
                foreach (ChainNode chain in contour)
                {
                    this.AddSegment(chain, chain.Next());
                }
            }
        }
        return first;
    }
    protected override global::SweepEvent CreateNode(int x, int y, global::SweepEvent source)
    {
        ChainNode chain = (ChainNode)source;
        PolygonSource side = chain.IsSubject ? PolygonSource.Subject : PolygonSource.Clip;
        return global::SweepEvent.Create(side, x, y, null);
    }
    protected override void InitializeNode(global::SweepEvent vertex, ref object head)
    {
        EdgeNode upper;
        ChainNode chain = (ChainNode)vertex;
        if (chain.Upper != null)
        {
            return;
        }
        chain.Upper = (upper = new EdgeNode(true));
        EdgeNode lower;
        chain.Lower = (lower = new EdgeNode(false));
        upper.Edge = (lower.Edge = chain);
        if (head == null)
        {
            head = (lower.NextEdge = (lower.PrevEdge = lower));
        }
        else
        {
            EdgeNode first = (EdgeNode)head;
            lower.PrevEdge = first.PrevEdge;
            lower.PrevEdge.NextEdge = lower;
            lower.NextEdge = first;
            first.PrevEdge = lower;
        }
        upper.PrevEdge = lower.PrevEdge;
        upper.PrevEdge.NextEdge = upper;
        upper.NextEdge = lower;
        lower.PrevEdge = upper;
    }
    public SweepRunner()
    {
    }
}
