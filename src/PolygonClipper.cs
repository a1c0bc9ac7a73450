/*
 * Computes boolean operations (intersection, union, xor and both differences) between two polygon
 * regions, together with the small linked structures the computation walks. Execute runs the
 * sweep, which leaves subject and clip contours in one circular ring joined by tailContour,
 * subject contours first and clip contours after them. It then builds the vertex edge list,
 * recounts vertices and bounds, and classifies each contour or node against the other region.
 * ComputeResult reads that classification through per-operation selector tables: whole contours
 * are copied and shared chains are traced into new contours. Positive contours go straight into
 * the result, while the rest wait in a pending stack and are appended at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
internal class PolygonClipper {
  private Region subjectRegion;
  private Contour subjectContours;
  private Region clipRegion;
  private Contour clipContours;
  /// <summary>
  /// Head of the list of vertex edge groups built by BuildEdges and chained through NextNode;
  /// CollectAll walks it to trace shared chains.
  /// </summary>
  private EdgeNode edgeList;

  private delegate Boolean ContourPredicate(Object target, Contour contour);
  /// <summary>
  /// Both selector tables are indexed by the integer value of the operation: slots 0 to 4 hold
  /// intersection, union, xor, difference and reverse difference, in the order the static
  /// constructor fills them.
  /// </summary>
  static private EdgeSelector[] edgeSelectors;
  private enum Side {
    Left,
    Right,
  }
  /// <summary>
  /// Decides whether a node's chain segment belongs in the output; on true, side tells the tracer
  /// to walk forward (Left) or backward (Right).
  /// </summary>
  private delegate Boolean EdgeSelector(ref Side side, ChainNode node);
  static private ContourSelector[] contourSelectors;
  static private ContourPredicate pointPredicate;
  static private ContourPredicate insidePredicate;
  private static Boolean ContainsPointPredicate(Object target, Contour contour) {
    return contour.ContainsPoint((GridPoint)target);
  }
  private static Boolean IsInsidePredicate(Object target, Contour contour) {
    return ((Contour)target).IsInside(contour);
  }
  private delegate Boolean ContourSelector(ref Side side, Contour contour);
  public PolygonClipper(Region subject, Region clip) {
    this.subjectRegion = subject;
    this.clipRegion = clip;
  }
  static PolygonClipper() {
    edgeSelectors = new EdgeSelector[5];
    edgeSelectors[0] = new EdgeSelector(SelectIntersection);
    edgeSelectors[1] = new EdgeSelector(SelectUnion);
    edgeSelectors[2] = new EdgeSelector(SelectXor);
    edgeSelectors[3] = new EdgeSelector(SelectDifference);
    edgeSelectors[4] = new EdgeSelector(SelectReverseDifference);
    contourSelectors = new ContourSelector[5];
    contourSelectors[0] = new ContourSelector(SelectIntersection);
    contourSelectors[1] = new ContourSelector(SelectUnion);
    contourSelectors[2] = new ContourSelector(SelectXor);
    contourSelectors[3] = new ContourSelector(SelectDifference);
    contourSelectors[4] = new ContourSelector(SelectReverseDifference);
    pointPredicate = new ContourPredicate(ContainsPointPredicate);
    insidePredicate = new ContourPredicate(IsInsidePredicate);
  }
  /// <summary>
  /// Steps must run in this order: the sweep fills both contour fields, and the later steps walk
  /// the ring starting from them. Classification runs twice, once for each region's contours
  /// against the other region, stopping where the other region's contours begin in the ring.
  /// </summary>
  public void Execute() {
    SweepRunner.Compute(this.subjectRegion, this.clipRegion, ref this.subjectContours, ref this.clipContours);
    BuildEdges(this.subjectContours, ref this.edgeList);
    UpdateBounds(this.subjectContours, this.clipContours);
    ClassifyContours(this.subjectContours, this.clipContours, this.clipRegion);
    ClassifyContours(this.clipContours, this.subjectContours, this.subjectRegion);
  }
  /// <summary>
  /// The result is rebuilt from the classification on each call, so one Execute can serve several
  /// operations. The finally block clears every node's visited flag so the next call traces from a
  /// clean state.
  /// </summary>
  public Region ComputeResult(AllaDex.PolyBoolean.c20.Operation operation, PolygonSource source) {
    Region result = new Region();
    Contour pending = null;
    try {
      CollectAll(this.subjectContours, result, ref pending, operation, source, this.edgeList);
      ReleaseContours(result, ref pending);
      return result;
    } catch {
      for (; pending != null; pending = pending.nextContour)
        pending.RemoveAllVertices();
      if (result != null)
        result.Clear();
      throw;
    } finally {
      Contour contour = this.subjectContours;
      // Because the ring holds clip contours after the subject contours, this loop resets visited
      // flags on both regions.
      do {
        foreach (ChainNode node in contour)
          node.visited = false;
        contour = contour.tailContour;
      } while (contour != this.subjectContours);
    }
  }
  /// <summary>
  /// The buffer is scratch space shared by every BuildEdgeRing call. When a node reports true, its
  /// contour is marked Excluded, so it is classified node by node and skipped by whole-contour
  /// collection.
  /// </summary>
  private static void BuildEdges(Contour first, ref EdgeNode edges) {
    List<EdgeNode> buffer = new List<EdgeNode>();
    Contour contour = first;
    do {
      foreach (ChainNode node in contour) {
        if (node.BuildEdgeRing(buffer, ref edges))
          contour.State(Contour.ContourState.Excluded);
      }
      contour = contour.tailContour;
    } while (contour != first);
    buffer.TrimExcess();
  }
  private static void UpdateBounds(Contour first, Contour other) {
    Contour contour = first;
    do {
      // The count is rebuilt from the nodes actually on the contour rather than trusted from
      // earlier insertions.
      contour.vertexCount = 0;
      foreach (ChainNode node in contour) {
        contour.vertexCount += 1;
        contour.IncludePoint(node.XCoordinate(), node.YCoordinate());
      }
      contour = contour.tailContour;
    } while (contour != first);
  }
  /// <summary>
  /// Walks from contour up to, but not including, stop. Contours that are not Excluded are
  /// classified whole: Finished when they lie inside region, Active otherwise. Excluded contours
  /// have only their nodes of Kind Sixth resolved.
  /// </summary>
  private static void ClassifyContours(Contour contour, Contour stop, Region region) {
    do {
      if (contour.State() == Contour.ContourState.Excluded) {
        foreach (ChainNode node in contour) {
          if (node.Kind == Stage.Sixth)
            ClassifyNode(node, region);
        }
      }
      else if (ContainsContour(contour, region)) {
        contour.State(Contour.ContourState.Finished);
      }
      else {
        contour.State(Contour.ContourState.Active);
      }
      contour = contour.tailContour;
    } while (contour != stop);
  }
  /// <summary>
  /// A target is in the region when, for some polygon, the predicate holds for its first contour
  /// and fails for every later one. Example: for a polygon with an outer contour and one hole, a
  /// point inside the hole passes the first test, but the second test returns true where false is
  /// expected, so that polygon does not match.
  /// </summary>
  private static Boolean IsInRegion(Object target, Region region, ContourPredicate predicate) {
    foreach (Polygon polygon in region) {
      Boolean outer = true;
      Boolean matched = true;
      foreach (Contour contour in polygon) {
        if (outer != predicate(target, contour)) {
          matched = false;
          break;
        }
        outer = false;
      }
      if (matched)
        return true;
    }
    return false;
  }
  private static Boolean ContainsPoint(GridPoint point, Region region) {
    return IsInRegion(point, region, pointPredicate);
  }
  private static Boolean ContainsContour(Contour contour, Region region) {
    return IsInRegion(contour, region, insidePredicate);
  }
  /// <summary>
  /// Edge lookup first tries the node's own Lower edge, then the next node's Upper edge. If
  /// neighbouring edges cannot settle the kind, the node inherits its predecessor's kind. When the
  /// predecessor is still unresolved (Fifth or Sixth), a point test sets First for inside the
  /// region and Second for outside.
  /// </summary>
  private static void ClassifyNode(ChainNode node, Region region) {
    EdgeNode edge = null;
    ChainNode start;
    if (node.Lower != null)
      edge = node.Lower;
    else {
      start = node.Next();
      if (start.Upper != null)
        edge = start.Upper;
    }
    if (edge != null) {
      if (ClassifyByNeighbours(node, edge))
        return;
    }

    Stage stage = node.Previous().Kind;
    if (stage == Stage.Sixth || stage == Stage.Fifth) {
      if (ContainsPoint(node.Point, region))
        stage = Stage.First;
      else
        stage = Stage.Second;
    }

    node.Kind = stage;
  }
  /// <summary>
  /// Walks the vertex's edge ring forward, then backward, for the nearest edges from the other
  /// polygon whose segment kind is not Fifth. Returns false only when no such forward edge exists.
  /// </summary>
  private static Boolean ClassifyByNeighbours(ChainNode node, EdgeNode edge) {
    EdgeNode next = null;
    EdgeNode candidate;

    for (candidate = edge.NextEdge; candidate != edge; candidate = candidate.NextEdge) {
      if (candidate.ResolveEdge().Kind != Stage.Fifth && candidate.IsSubject() != edge.IsSubject()) {
        next = candidate;
        break;
      }
    }

    if (next == null)
      return false;

    EdgeNode previous = null;
    EdgeNode other;

    for (other = edge.PrevEdge; other != edge; other = other.PrevEdge) {
      if (other.ResolveEdge().Kind != Stage.Fifth && other.IsSubject() != edge.IsSubject()) {
        previous = other;
        break;
      }
    }

    // An identical-direction neighbour on either side marks the segment as shared, and that takes
    // precedence over the inside/outside test.
    if (MarkShared(edge, next) || MarkShared(edge, previous))
      return true;

    Stage stage;

    // The segment counts as inside only when the next other-polygon edge is a left edge and the
    // previous one is not. Every other combination counts as outside.
    if (next.IsLeft() && !previous.IsLeft()) {
      stage = Stage.First;
    }
    else {
      stage = Stage.Second;
    }
    node.Kind = stage;
    return true;
  }
  /// <summary>
  /// Only exactly equal vectors count as shared; parallel edges of different lengths return false.
  /// Equal left/right orientation gives Third and opposite gives Fourth. The chosen nodes are the
  /// starts of each segment (Previous for left edges), and each gets the other as its PairedEdge so
  /// tracing can mark both visited together.
  /// </summary>
  private static Boolean MarkShared(EdgeNode first, EdgeNode second) {
    if (!first.Vector.IsSameDirection(second.Vector))
      return false;

    Stage stage;
    ChainNode secondNode, firstNode;

    if (second.IsLeft() == first.IsLeft()) {
      stage = Stage.Third;

      if (second.IsLeft()) {
        secondNode = second.Edge.Previous();
        firstNode = first.Edge.Previous();
      }
      else {
        secondNode = second.Edge;
        firstNode = first.Edge;
      }
    }
    else {
      stage = Stage.Fourth;

      if (second.IsLeft()) {
        secondNode = second.Edge.Previous();
        firstNode = first.Edge;
      }
      else {
        secondNode = second.Edge;
        firstNode = first.Edge.Previous();
      }
    }

    secondNode.Kind = stage;
    secondNode.Lower.PairedEdge = firstNode;

    firstNode.Kind = stage;
    firstNode.Lower.PairedEdge = secondNode;

    return true;
  }
  /// <summary>
  /// Non-excluded contours accepted by the operation's contour selector are cloned into the
  /// requested source. A Right side reverses the clone. Clones that fail Simplify lose their
  /// vertices and are not output.
  /// </summary>
  private static void CollectContours(Contour first, Region result, ref Contour pending, AllaDex.PolyBoolean.c20.Operation operation, PolygonSource source) {
    Int32 index = (Int32)operation;
    Contour contour = first;
    Side side;
    Contour copy;

    do {
      if (contour.State() != Contour.ContourState.Excluded) {
        side = Side.Left;
        if (contourSelectors[index](ref side, contour)) {
          copy = contour.CloneAs(source);
          if (!copy.Simplify())
            copy.RemoveAllVertices();
          else {
            if (side == Side.Right)
              copy.Reverse();
            AddToOutput(copy, result, ref pending);
          }
        }
      }
      contour = contour.tailContour;
    } while (contour != first);
  }
  /// <summary>
  /// Nodes already visited were emitted by an earlier trace and are skipped. A Right start begins
  /// at node.Next() so that the segment's start node ends up as the first marker.
  /// </summary>
  private static void CollectChain(ChainNode node, Region result, ref Contour pending, AllaDex.PolyBoolean.c20.Operation operation, PolygonSource source) {
    Int32 index = (Int32)operation;
    EdgeSelector selector = edgeSelectors[index];
    Side side = Side.Left;

    if (!node.visited && selector(ref side, node)) {
      Contour contour = null;
      if (side == Side.Left)
        TraceChain(ref contour, edgeSelectors[index], side, source, node);
      else
        TraceChain(ref contour, edgeSelectors[index], side, source, node.Next());

      // Degenerate traced contours, which Simplify rejects, are emptied instead of being output.
      if (contour.Simplify()) {
        AddToOutput(contour, result, ref pending);
      }
      else {
        contour.RemoveAllVertices();
      }
    }
  }
  /// <summary>
  /// Whole contours are gathered first. Then, for each vertex group, the group's own edge and every
  /// other edge around it get a chance to start a trace.
  /// </summary>
  private static void CollectAll(Contour first, Region result, ref Contour pending, AllaDex.PolyBoolean.c20.Operation operation, PolygonSource source, EdgeNode edges) {
    CollectContours(first, result, ref pending, operation, source);

    for (EdgeNode edge = edges; edge != null; edge = edge.NextNode) {
      ChainNode node = edge.Edge;
      CollectChain(node, result, ref pending, operation, source);

      for (EdgeNode other = node.Upper.NextEdge; other != node.Upper; other = other.NextEdge)
        CollectChain(other.Edge, result, ref pending, operation, source);
    }
  }
  /// <summary>
  /// Non-positive contours are pushed onto the pending stack, so ReleaseContours adds them in
  /// reverse push order and after all positive ones.
  /// </summary>
  internal static void AddToOutput(Contour contour, Region result, ref Contour pending) {
    if (contour.IsPositive()) {
      result.AddContour(contour);
    }
    else {
      contour.nextContour = pending;
      pending = contour;
    }
  }
  /// <summary>
  /// Marker is the node whose visited flag stands for the segment being walked: the current node
  /// when moving forward, its predecessor when moving backward. Tracing stops once the next
  /// segment's marker is already visited, which closes the contour at its start.
  /// </summary>
  private static void TraceChain(ref Contour contour, EdgeSelector selector, Side side, PolygonSource source, ChainNode start) {
    ChainNode current = start;
    ChainNode marker;

    if (side == Side.Left)
      marker = start;
    else
      marker = start.Previous();

    Side direction = side;

    do {
      ContourVertexAppender.AddVertexOrCreate(ref contour, source, current.XCoordinate(), current.YCoordinate(), current.Data);
      marker.visited = true;
      // Shared segments (Third or Fourth) also mark their partner, so the duplicate segment of the
      // other polygon is not traced again.
      switch (marker.Kind) {
      case Stage.Third:
      case Stage.Fourth:
        marker.Lower.PairedEdge.visited = true;
        break;
      }
      ChainNode following;
      if (direction == Side.Left)
        following = current.Next();
      else
        following = current.Previous();
      current = NextChain(ref direction, selector, following);
      if (direction == Side.Left)
        marker = current;
      else
        marker = current.Previous();
    } while (!marker.visited);
  }
  /// <summary>
  /// Scans the vertex's edges backward from the entry edge, skipping edges identical in direction
  /// to it. The first one the selector accepts supplies the next node, and side is updated by the
  /// selector. With no edge, or no accepted one, the trace continues along the same chain from
  /// node.
  /// </summary>
  private static ChainNode NextChain(ref Side side, EdgeSelector selector, ChainNode node) {
    EdgeNode edge;
    if (side == Side.Left)
      edge = node.Upper;
    else
      edge = node.Lower;

    if (edge != null) {
      for (EdgeNode candidate = edge.PrevEdge; candidate != edge; candidate = candidate.PrevEdge) {
        if (!edge.Vector.IsSameDirection(candidate.Vector)) {
          ChainNode resolved = candidate.ResolveEdge();
          if (selector(ref side, resolved))
            return candidate.Edge;
        }
      }
    }
    return node;
  }
  /// <summary>
  /// The node selectors read First as inside the other region, Second as outside, Third as shared
  /// with the same direction and Fourth as shared with opposite direction. Union keeps outside and
  /// same-direction segments.
  /// </summary>
  private static Boolean SelectUnion(ref Side side, ChainNode node) {
    Stage stage = node.Kind;
    if (stage == Stage.Second || stage == Stage.Third) {
      side = Side.Left;
      return true;
    }
    return false;
  }
  private static Boolean SelectIntersection(ref Side side, ChainNode node) {
    Stage stage = node.Kind;
    if (stage == Stage.First || stage == Stage.Third) {
      side = Side.Left;
      return true;
    }
    return false;
  }
  /// <summary>
  /// Xor keeps outside segments forward and inside segments backward; shared segments are dropped.
  /// </summary>
  private static Boolean SelectXor(ref Side side, ChainNode node) {
    Stage stage = node.Kind;
    if (stage == Stage.Second) {
      side = Side.Left;
      return true;
    }
    if (stage == Stage.First) {
      side = Side.Right;
      return true;
    }
    return false;
  }
  /// <summary>
  /// Difference keeps subject segments that are outside or oppositely shared, and clip segments
  /// that are inside or oppositely shared, walked backward.
  /// </summary>
  private static Boolean SelectDifference(ref Side side, ChainNode node) {
    Stage stage = node.Kind;
    if (node.IsSubject) {
      if (stage == Stage.Second || stage == Stage.Fourth) {
        side = Side.Left;
        return true;
      }
      return false;
    }
    if (stage == Stage.First || stage == Stage.Fourth) {
      side = Side.Right;
      return true;
    }
    return false;
  }
  private static Boolean SelectReverseDifference(ref Side side, ChainNode node) {
    Stage stage = node.Kind;
    if (node.IsSubject) {
      if (stage == Stage.First || stage == Stage.Fourth) {
        side = Side.Right;
        return true;
      }
      return false;
    }
    if (stage == Stage.Second || stage == Stage.Fourth) {
      side = Side.Left;
      return true;
    }
    return false;
  }
  /// <summary>
  /// The contour selectors mirror the node selectors, reading Finished as inside the other region
  /// and Active as outside.
  /// </summary>
  private static Boolean SelectIntersection(ref Side side, Contour contour) {
    if (contour.State() == Contour.ContourState.Finished) {
      side = Side.Left;
      return true;
    }
    return false;
  }
  private static Boolean SelectUnion(ref Side side, Contour contour) {
    if (contour.State() == Contour.ContourState.Active) {
      side = Side.Left;
      return true;
    }
    return false;
  }
  private static Boolean SelectXor(ref Side side, Contour contour) {
    switch (contour.State()) {
    case Contour.ContourState.Active:
      side = Side.Left;
      return true;
    case Contour.ContourState.Finished:
      side = Side.Right;
      return true;
    }
    return false;
  }
  private static Boolean SelectDifference(ref Side side, Contour contour) {
    if (contour.IsSubject()) {
      if (contour.State() == Contour.ContourState.Active) {
        side = Side.Left;
        return true;
      }
      return false;
    }
    if (contour.State() == Contour.ContourState.Finished) {
      side = Side.Right;
      return true;
    }
    return false;
  }
  private static Boolean SelectReverseDifference(ref Side side, Contour contour) {
    if (contour.IsSubject()) {
      if (contour.State() == Contour.ContourState.Finished) {
        side = Side.Right;
        return true;
      }
      return false;
    }
    if (contour.State() == Contour.ContourState.Active) {
      side = Side.Left;
      return true;
    }
    return false;
  }
  /// <summary>
  /// Moves every pending contour into the result, unlinking each from the stack first. An empty
  /// stack returns at once, even when result is null.
  /// </summary>
  internal static void ReleaseContours(Region result, ref Contour pending) {
    if (pending == null)
      return;
    if (result == null)
      throw new AllaDex.PolyBoolean.c20.InvalidArgumentException();
    while (pending != null) {
      Contour next = pending.nextContour;
      pending.nextContour = null;
      result.AddContour(pending);
      pending = next;
    }
  }
}
/// <summary>
/// Edge direction as integer deltas, used to order edges around a shared vertex.
/// </summary>
internal struct EdgeVector {
  public Int32 DeltaX;
  public Int32 DeltaY;

  /// <summary>
  /// Half-open quadrants put every nonzero vector in exactly one quadrant: (1,0) gives 0, (0,1)
  /// gives 1, (-1,0) gives 2 and (0,-1) gives 3. A zero vector gives -1.
  /// </summary>
  public Int32 Quadrant() {
    if (this.DeltaX > 0 && this.DeltaY >= 0)
      return 0;

    if (this.DeltaX <= 0 && this.DeltaY > 0)
      return 1;

    if (this.DeltaX < 0 && this.DeltaY <= 0)
      return 2;

    if (this.DeltaX >= 0 && this.DeltaY < 0)
      return 3;

    return -1;
  }
  public void SetFromPoints(GridPoint from, GridPoint to) {
    this.DeltaX = to.X - from.X;
    this.DeltaY = to.Y - from.Y;
  }
  public Boolean IsSameDirection(EdgeVector other) {
    if (this.DeltaX == other.DeltaX)
      return this.DeltaY == other.DeltaY;
    return false;
  }
  /// <summary>
  /// Orders vectors by counter-clockwise angle from the positive x axis. Quadrants are compared
  /// first, then the sign of a cross product. Example: (2,1) against (1,2) shares quadrant 0, and
  /// the cross is 1*1-2*2 = -3, so it returns -1. The products use 64 bits so large deltas cannot
  /// overflow.
  /// </summary>
  public Int32 CompareAngle(EdgeVector other) {
    Int32 selfQuadrant = this.Quadrant();
    Int32 otherQuadrant = other.Quadrant();

    if (selfQuadrant != otherQuadrant)
      return selfQuadrant-otherQuadrant;

    Int64 cross = (Int64)this.DeltaY*(Int64)other.DeltaX-(Int64)this.DeltaX*(Int64)other.DeltaY;
    if (cross < 0)
      return -1;

    if (cross > 0)
      return 1;

    return 0;
  }
}
/// <summary>
/// One edge meeting a vertex. PrevEdge and NextEdge form the ring of edges around that vertex, and
/// NextNode links one edge per vertex group into the list that BuildEdges produces.
/// </summary>
internal class EdgeNode : IComparer<EdgeNode> {
  private const Byte LeftFlag = 1;

  private const Byte DoneFlag = 2;

  private const Byte SubjectFlag = 4;
  public EdgeNode PrevEdge;
  public EdgeNode NextEdge;
  public EdgeNode NextNode;
  public ChainNode Edge;
  public EdgeVector Vector;
  public ChainNode PairedEdge;
  public Int32 Flags;
  public EdgeNode() {
    this.NextNode = null;
    this.Vector.DeltaX = 0;
    this.Vector.DeltaY = 0;
  }
  /// <summary>
  /// Flags start with only the left bit set or cleared; the subject and done bits are set
  /// afterwards.
  /// </summary>
  public EdgeNode(Boolean left) {
    if (left) {
      this.Flags = LeftFlag;
    }
    else {
      this.Flags = 0;
    }
  }
  private void SetFlag(Boolean value, Byte flag) {
    if (value)
      this.Flags |= flag;
    else
      this.Flags &= ~flag;
  }
  public Boolean IsLeft() {
    return (this.Flags&LeftFlag) != 0;
  }
  /// <summary>
  /// A left edge belongs to the segment that starts at the node before Edge, so that earlier node
  /// carries the segment's kind.
  /// </summary>
  public ChainNode ResolveEdge() {
    if (!this.IsLeft())
      return this.Edge;
    return this.Edge.Previous();
  }
  public void MarkDone() {
    this.Flags |= DoneFlag;
  }
  public Boolean IsDone() {
    return (this.Flags&DoneFlag) != 0;
  }
  public void SetSubject(Boolean value) {
    this.SetFlag(value, SubjectFlag);
  }
  public Boolean IsSubject() {
    return (this.Flags&SubjectFlag) != 0;
  }
  Int32 IComparer<EdgeNode>.Compare(EdgeNode first, EdgeNode second) {
    return CompareEdges(first, second);
  }
  /// <summary>
  /// Ties in angle are broken by putting subject edges before clip edges, then left edges before
  /// right edges. Example: two edges with equal vectors, one subject and one clip, order the
  /// subject edge first.
  /// </summary>
  public static Int32 CompareEdges(EdgeNode first, EdgeNode second) {
    if (Object.ReferenceEquals(first, second))
      return 0;
    int angle = first.Vector.CompareAngle(second.Vector);
    if (angle != 0)
      return angle;
    if (first.Edge.IsSubject != second.Edge.IsSubject) {
      if (!first.Edge.IsSubject) {
        return 1;
      }
      return -1;
    }
    if (first.IsLeft() == second.IsLeft())
      return 0;
    if (!first.IsLeft()) {
      return 1;
    }
    return -1;
  }
}
internal class NodeBase {
  private NodeBase.NodeKind kind;

  public NodeBase.NodeKind GetKind() {
    return this.kind;
  }
  protected NodeBase(NodeBase.NodeKind kind) {
    this.kind = kind;
  }
  public enum NodeKind {
    Primary,
    Secondary,
    Ring,
  }
}
/// <summary>
/// Node of a circular doubly linked ring whose head is held by the caller.
/// </summary>
internal class VertexRing : NodeBase {
  public VertexRing NextRing;
  private VertexRing prevRing;
  public ScanEvent StartEvent;
  public ScanEvent EndEvent;
  public ScanEvent ToEvent;
  public ScanEvent FromEvent;
  public VertexRing Upper;
  public VertexRing Lower;
  public VertexRing Previous;
  public VertexRing Successor;
  public LinkWrapper Handle;
  public Boolean Visited;
  /// <summary>
  /// An empty ring becomes this node alone. Otherwise the node is spliced in just before head,
  /// making it the last element.
  /// </summary>
  private void AddToRing(ref VertexRing head) {
    if (head == null) {
      this.NextRing = this.prevRing = this;
      head = this;
      return;
    }
    VertexRing last;
    (last = head.prevRing).NextRing = this;
    head.prevRing = this;
    this.NextRing = head;
    this.prevRing = last;
  }
  public VertexRing(ref VertexRing head) : base(NodeBase.NodeKind.Ring) {
    this.AddToRing(ref head);
  }
  /// <summary>
  /// Copies every payload field from source but none of the ring links, which come from insertion
  /// into head's ring.
  /// </summary>
  public VertexRing(ref VertexRing head, VertexRing source) : base(NodeBase.NodeKind.Ring) {
    this.AddToRing(ref head);
    this.StartEvent = source.StartEvent;
    this.EndEvent = source.EndEvent;
    this.ToEvent = source.ToEvent;
    this.FromEvent = source.FromEvent;
    this.Upper = source.Upper;
    this.Lower = source.Lower;
    this.Previous = source.Previous;
    this.Successor = source.Successor;
    this.Handle = source.Handle;
    this.Visited = source.Visited;
  }
  /// <summary>
  /// Head moves on when this node is removed. If it moves back onto this node, the node was alone
  /// and the ring becomes empty.
  /// </summary>
  public void RemoveFromRing(ref VertexRing head) {
    if (this == head)
      head = this.NextRing;
    if (this == head) {
      head = null;
      return;
    }
    (this.NextRing.prevRing = this.prevRing).NextRing = this.NextRing;
    this.NextRing = this.prevRing = null;
  }
}
internal class PrimaryLink : NodeBase {
  public ScanEvent Event;
  public LinkWrapper Next;
  public LinkWrapper Previous;
  public PrimaryLink() : base(NodeKind.Primary) {
  }
}
internal class SecondaryLink : NodeBase {
  public ScanEvent Event;
  public LinkWrapper Next;
  public LinkWrapper Previous;
  public SecondaryLink() : base(NodeKind.Secondary) {
  }
}
/// <summary>
/// Holds a primary or secondary link, a ring node, or nothing. An empty wrapper reports the Ring
/// kind.
/// </summary>
internal class LinkWrapper {
  public LinkWrapper Next;
  private NodeBase node;

  private LinkWrapper(NodeBase node) {
    this.node = node;
  }
  public static LinkWrapper CreateSecondary() {
    return new LinkWrapper(new SecondaryLink());
  }
  public static LinkWrapper CreatePrimary() {
    return new LinkWrapper(new PrimaryLink());
  }
  public static LinkWrapper CreateEmpty() {
    return new LinkWrapper(null);
  }
  public NodeBase.NodeKind GetKind() {
    if (this.node != null)
      return this.node.GetKind();
    return NodeBase.NodeKind.Ring;
  }
  /// <summary>
  /// Changing kind replaces the held node with a fresh one, so any fields of the previous node are
  /// lost.
  /// </summary>
  private NodeBase EnsureKind(NodeBase.NodeKind kind) {
    NodeBase.NodeKind current = this.GetKind();
    if (kind != current) {
      this.node = null;
      if (kind == NodeBase.NodeKind.Secondary) {
        this.node = new SecondaryLink();
      }
      else if (kind == NodeBase.NodeKind.Primary) {
        this.node = new PrimaryLink();
      }
    }
    return this.node;
  }
  public PrimaryLink EnsurePrimary(ScanEvent evt) {
    PrimaryLink link = (PrimaryLink)this.EnsureKind(NodeBase.NodeKind.Primary);
    link.Event = evt;
    return link;
  }
  public SecondaryLink EnsureSecondary(ScanEvent evt) {
    SecondaryLink link = (SecondaryLink)this.EnsureKind(NodeBase.NodeKind.Secondary);
    link.Event = evt;
    return link;
  }
  /// <summary>
  /// These casts throw InvalidCastException when the held node is of another kind.
  /// </summary>
  public SecondaryLink AsSecondary() {
    return (SecondaryLink)this.node;
  }
  public PrimaryLink AsPrimary() {
    return (PrimaryLink)this.node;
  }
  public VertexRing AsRing() {
    return (VertexRing)this.node;
  }
  public VertexRing SetRing(VertexRing ring) {
    this.node = ring;
    return ring;
  }
}
internal class SpanRecord {
  public ScanEvent Event;
  public SpanRecord Next;
  public SpanRecord Previous;
  public Boolean IsMarked;
  public SpanRecord() {
  }
}
/// <summary>
/// Vertex of a contour, linked into a circular doubly linked list; a new event starts as a ring of
/// one.
/// </summary>
internal class SweepEvent {
  internal Contour Contour;
  internal GridPoint Point;
  internal object Payload;
  internal object Data;
  internal SweepEvent NextEvent;
  internal SweepEvent PreviousEvent;
  protected SweepEvent(Int32 x, Int32 y, Object data) {
    this.Point.X = x;
    this.Point.Y = y;
    this.Data = data;
    this.NextEvent = this.PreviousEvent = this;
  }
  /// <summary>
  /// Subject and Clip sources produce chain nodes carrying that flag, Both produces a ScanEvent,
  /// and any other source produces a plain event.
  /// </summary>
  public static SweepEvent Create(PolygonSource source, Int32 x, Int32 y, Object data) {
    if (source == PolygonSource.Subject || source == PolygonSource.Clip) {
      return new ChainNode(x, y, data, source == PolygonSource.Subject);
    }
    if (source == PolygonSource.Both) {
      return new ScanEvent(x, y, data);
    }
    return new SweepEvent(x, y, data);
  }
  public SweepEvent CreateLike(PolygonSource source) {
    return Create(source, this.XCoordinate(), this.YCoordinate(), this.Data);
  }
  public Int32 XCoordinate() {
    return this.Point.X;
  }
  public Int32 YCoordinate() {
    return this.Point.Y;
  }
  public ScanEvent PayloadNode() {
    return (ScanEvent)this.Payload;
  }
  public Contour GetContour() {
    return this.Contour;
  }
  /// <summary>
  /// Splices this event right after other, adopts other's contour and increments that contour's
  /// vertex count.
  /// </summary>
  public void InsertAfter(SweepEvent other) {
    (((this.NextEvent = other.NextEvent).PreviousEvent = this).PreviousEvent = other).NextEvent = this;
    this.Contour = other.Contour;
    this.Contour.vertexCount++;
  }
  /// <summary>
  /// Closes the gap left in the list, then resets this event to a ring of one, detached from any
  /// contour and payload.
  /// </summary>
  public void Unlink() {
    (this.PreviousEvent.NextEvent = this.NextEvent).PreviousEvent = this.PreviousEvent;
    this.PreviousEvent = this.NextEvent = this;
    this.Contour = null;
    this.Payload = null;
  }
}
/// <summary>
/// Sweep vertex with four child slots and four span slots, allocated on construction. GetNext and
/// GetPrevious assume the neighbouring events are also ScanEvents.
/// </summary>
internal class ScanEvent : SweepEvent {
  public LinkWrapper InChain;
  public LinkWrapper OutChain;
  public ScanEvent[] Children;
  public SpanRecord[] Ranges;
  public UInt32 Bits;
  public ScanEvent GetNext() {
    return (ScanEvent)this.NextEvent;
  }
  public ScanEvent GetPrevious() {
    return (ScanEvent)this.PreviousEvent;
  }
  public ScanEvent(Int32 x, Int32 y, Object data) : base(x, y, data) {
    this.Children = new ScanEvent[4];
    this.Ranges = new SpanRecord[4];
  }
}
