/*
 * Holds polygons in a circular doubly linked ring entered at headPolygon, with a count and a
 * version counter that its enumerator captures. AddPolygon, RemovePolygon and Clear bump the
 * version, while the internal LinkPolygon and UnlinkPolygon only relink. CloneAs builds a copy
 * polygon by polygon and clears the copy if a library exception escapes. AddContour sorts a
 * contour into the set: an outer contour opens a new polygon, and a hole joins the innermost
 * polygon whose outer contour surrounds it.
 */
#region Using directives

using System.Collections;
using AllaDex.PolyBoolean.c20;

#endregion

/// <summary>
/// Represents a set of polygons.
/// </summary>
internal class Region : IEnumerable
{
    /// <summary>
    /// Wraps to zero after uint.MaxValue in IncrementVersion; RegionEnumerator compares against the
    /// value it captured at creation.
    /// </summary>
    internal uint version;
    internal Polygon headPolygon;
    internal int numPolygons;

    internal void IncrementVersion()
    {
        if (version == uint.MaxValue)
            version = 0;
        else
            ++version;
    }

    class RegionEnumerator : EnumeratorBase, IEnumerator
    {
        Region parent;
        Polygon current;

        public RegionEnumerator(Region parent)
            : base(parent.version)
        {
            this.parent = parent;
            current = null;
        }

        object IEnumerator.Current
        {
            get
            {
                if (current == null)
                    ValidateCurrent();

                return current;
            }
        }

        /// <summary>
        /// Starts at headPolygon and follows nextPolygon; reaching the head again ends the walk,
        /// since the ring has no null link.
        /// </summary>
        bool IEnumerator.MoveNext()
        {
            CheckVersion(parent.version);

            if (state != EnumState.Finished)
            {
                if (state == EnumState.NotStarted)
                {
                    current = parent.headPolygon;
                    if (current != null)
                    {
                        state = EnumState.Running;
                        return true;
                    }
                }
                else
                {
                    current = current.nextPolygon;
                    if (current != parent.headPolygon)
                    {
                        return true;
                    }
                    else
                        current = null;
                }

                state = EnumState.Finished;
            }

            return false;
        }

        void IEnumerator.Reset()
        {
            CheckVersion(parent.version);
            state = EnumState.NotStarted;

            current = null;
        }
    }

    /// <summary>
    /// Initializes an instance of the Region class.
    /// </summary>
    public Region()
    {
    }

    /// <summary>
    /// Gets an enumerator that is used to iterate through the region's polygons.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        return new RegionEnumerator(this);
    }

    /// <summary>
    /// Gets number of polygons in instance of the Region.
    /// </summary>
    public int PolygonCount()
    {
        return numPolygons;
    }

    /// <summary>
    /// Gets true if instance of the Region contains no polygons.
    /// </summary>
    public bool IsEmpty()
    {
        // Emptiness is read from the head, not from numPolygons.
        return headPolygon == null;
    }

    /// <summary>
    /// Clears set of the polygons.
    /// </summary>
    public void Clear()
    {
        // Each UnlinkPolygon moves the head forward, so the loop ends once the last, self-linked
        // polygon is removed; the version is bumped once for the whole clear.
        while (headPolygon != null)
            UnlinkPolygon(headPolygon);

        IncrementVersion();
    }

    /// <summary>
    /// Adds polygon to the Region instance.
    /// </summary>
    /// <param name="polygon">Polygon that will be added.</param>
    public void AddPolygon(Polygon polygon)
    {
        LinkPolygon(polygon);
        IncrementVersion();
    }

    /// <summary>
    /// Appends before the head, which is the end of the ring. With head H alone, adding P sets H's
    /// next to P and P's next to H, and the previous links likewise, so enumeration keeps insertion
    /// order.
    /// </summary>
    internal void LinkPolygon(Polygon polygon)
    {
        if (null != polygon.region)
            throw new InvalidArgumentException("Polygon already added to Region.");

        if (polygon != null)
        {
            if (headPolygon == null)
                headPolygon = polygon;
            else
            {
                polygon.previousPolygon = headPolygon.previousPolygon;
                polygon.previousPolygon.nextPolygon = polygon;
                polygon.nextPolygon = headPolygon;
                headPolygon.previousPolygon = polygon;
            }
        }

        // Setting region records ownership, which RemovePolygon checks and a second LinkPolygon
        // rejects.
        polygon.region = this;
        ++numPolygons;
    }

    /// <summary>
    /// Removes specified polygon if presented in instance of the Region class.
    /// </summary>
    /// <param name="polygon">Polygon to be removed from set.</param>
    public void RemovePolygon(Polygon polygon)
    {
        if (this != polygon.OwnerRegion())
            throw new InvalidArgumentException("Polygon does not belongs this region.");

        UnlinkPolygon(polygon);
        IncrementVersion();
    }

    /// <summary>
    /// A polygon that is still the head after advancing was alone, so the region becomes empty.
    /// Otherwise its neighbours are joined and it is linked back to itself, the state a new Polygon
    /// starts in, so it can be added again.
    /// </summary>
    internal void UnlinkPolygon(Polygon polygon)
    {
        if (polygon == headPolygon)
            headPolygon = polygon.nextPolygon;

        if (polygon == headPolygon)
            headPolygon = null;
        else
        {
            polygon.previousPolygon.nextPolygon = polygon.nextPolygon;
            polygon.nextPolygon.previousPolygon = polygon.previousPolygon;

            polygon.previousPolygon = polygon;
            polygon.nextPolygon = polygon;
        }

        polygon.region = null;

        --numPolygons;
    }

    public void ExpandBounds(ref GridPoint min, ref GridPoint max)
    {
        foreach (Polygon polygon in this)
            polygon.ExpandBounds(ref min, ref max);
    }

    public void Triangulate(int seed)
    {
        foreach (Polygon polygon in this)
            polygon.Triangulate(seed);
    }

    public void ClearTriangles()
    {
        foreach (Polygon polygon in this)
            polygon.ClearTriangles();
    }

    /// <summary>
    /// Each polygon is cloned with the same source marking; on a library exception the partial copy
    /// is cleared before rethrowing, so the caller gets either a full copy or the exception.
    /// </summary>
    public Region CloneAs(PolygonSource source)
    {
        Region result = new Region();

        try
        {
            foreach (Polygon polygon in this)
            {
                Polygon copy = polygon.CloneAs(source);
                result.LinkPolygon(copy);
            }

            return result;
        }
        catch (AllaDex.PolyBoolean.c20.Exception)
        {
            result.Clear();
            throw;
        }
    }

    /// <summary>
    /// Neither the region's version nor the holder polygon's version is bumped here.
    /// </summary>
    public void AddContour(Contour contour)
    {
        Polygon holder;

        // A positive contour always starts a new polygon and becomes its first contour, since
        // Polygon.LinkContour puts positive contours at the front.
        if (contour.IsPositive())
        {
            holder = new Polygon();
            LinkPolygon(holder);
        }
        else
        {
            holder = null;
            Polygon candidate = headPolygon;

            if (candidate == null)
                throw new InvalidArgumentException();

            // Walks every polygon. A candidate qualifies when the hole lies inside its first
            // (outer) contour, and it replaces the current holder when its own outer contour lies
            // inside the holder's, so with nesting the innermost wins. If outer A contains outer B
            // and the hole sits inside B, then B wins in either order.
            do
            {
                if (contour.IsInside(candidate.FirstContour()))
                    if (holder == null || candidate.FirstContour().IsInside(holder.FirstContour()))
                        holder = candidate;

                candidate = candidate.nextPolygon;
            }
            while (candidate != headPolygon);

            // A hole given to a region with no polygons, or lying outside every outer contour, is
            // rejected.
            if (holder == null)
                throw new InvalidArgumentException();
        }

        holder.LinkContour(contour);
    }
}
