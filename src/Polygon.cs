using System.Collections;
using AllaDex.PolyBoolean.c20;

/// <summary>
/// Represents a polygon.
/// Polygon can contain a set of discrete contours.
/// </summary>
internal class Polygon: IEnumerable
{
    uint version;
    int contourCount;
    /// <summary>
    /// A singly linked list through nextContour. The positive outer contour is first, and the holes
    /// follow it.
    /// </summary>
    Contour contours;
    internal Region region;
    /// <summary>
    /// Circular links; a polygon outside any region links to itself.
    /// </summary>
    internal Polygon nextPolygon;
    internal Polygon previousPolygon;
    /// <summary>
    /// Set by triangulation; null when the polygon has not been triangulated.
    /// </summary>
    internal Triangle[] triangles;

    /// <summary>
    /// Gets the region that holds the polygon.
    /// </summary>
    public Region OwnerRegion()
    {
        return region;
    }

    /// <summary>
    /// Gets number of contours in the polygon.
    /// </summary>
    public int ContourCount()
    {
        return contourCount;
    }

    /// <summary>
    /// Gets the first contour of the polygon.
    /// </summary>
    public Contour FirstContour()
    {
        return contours;
    }

    /// <summary>
    /// Initializes an instance of the polygon.
    /// </summary>
    public Polygon()
    {
        nextPolygon = previousPolygon = this;
    }

    /// <summary>
    /// Clones given instance of the polygon.
    /// </summary>
    /// <param name="source">Defines the source that the cloned contours are marked with.</param>
    /// <returns>Cloned polygon that consist of copies of polygon's contours.</returns>
    public Polygon CloneAs(PolygonSource source)
    {
        Polygon copy = new Polygon();

        try
        {
            foreach (Contour contour in this)
            {
                Contour c = contour.CloneAs(source);
                copy.LinkContour(c);
            }

            return copy;
        }
        catch (AllaDex.PolyBoolean.c20.Exception)
        {
            copy.ReleaseContours();
            throw;
        }
        finally
        {
            if (source != PolygonSource.None)
                ResetVertexLinks();
        }
    }

    /// <summary>
    /// Clears list of contours.
    /// </summary>
    public void ReleaseContours()
    {
        // Each contour loses its vertices before being unlinked, and the triangulation is dropped
        // as well.
        while (this.contours != null)
        {
            contours.RemoveAllVertices();
            UnlinkContour(contours);
        }

        triangles = null;
    }

    /// <summary>
    /// Adds new contour to the polygon.
    /// </summary>
    /// <param name="contour">Contour that will be added to the polygon.</param>
    public void AddContour(Contour contour)
    {
        LinkContour(contour);
        IncrementVersion();
    }

    /// <summary>
    /// Removes contour from the polygon.
    /// </summary>
    /// <param name="contour">Contour that will be removed from the polygon.</param>
    public void RemoveContour(Contour contour)
    {
        if (contour.Polygon() != this)
            throw new InvalidArgumentException("Contour does not belongs this polygon.");

        UnlinkContour(contour);
        IncrementVersion();
    }

    internal void UnlinkContour(Contour contour)
    {
        if (contour == this.contours)
            this.contours = this.contours.nextContour;
        else
        {
            Contour pass = this.contours;
            while (contour != pass.nextContour)
                pass = pass.nextContour;

            pass.nextContour = contour.nextContour;
        }

        // Clears the link and the owner so the contour can be linked again.
        contour.nextContour = null;
        contour.owningPolygon = null;
        --contourCount;
    }

    /// <summary>
    /// Gets an enumerator that is used to iterate through the polygon's contours.
    /// </summary>
    /// <returns>An IEnumerator that is used to iterate through the collection of contours.</returns>
    public IEnumerator GetEnumerator()
    {
        return new PolygonEnumerator(this);
    }

    /// <summary>
    /// Triangulates polygon.
    /// </summary>
    /// <param name="seed">Seeds the random order in which the polygon's edges are added.</param>
    /// <exception cref="InternalErrorException"/>
    /// <exception cref="HugePolygonException"/>
    public void Triangulate(int seed)
    {
        // The previous triangulation is dropped before the new run starts.
        triangles = null;
        // The triangulator is disposed even when triangulation throws.
        using (PolygonTriangulator triangulator = new PolygonTriangulator())
        {
            triangulator.Triangulate(this, seed);
        }
    }

    /// <summary>
    /// Drops the triangulation of the polygon.
    /// </summary>
    public void ClearTriangles()
    {
        triangles = null;
    }

    /// <summary>
    /// Expands the given bounds so that they enclose all contours of the polygon.
    /// </summary>
    public void ExpandBounds(ref GridPoint min, ref GridPoint max)
    {
        foreach (Contour contour in this)
        {
            contour.ExpandBounds(ref min, ref max);
        }
    }

    /// <summary>
    /// A positive contour becomes the head; a negative one goes right after the head. The outer
    /// contour must be linked first, or a null head throws NullReferenceException. The version is
    /// not bumped here.
    /// </summary>
    internal void LinkContour(Contour contour)
    {
        if (contour.IsPositive())
        {
            contour.nextContour = this.contours;
            this.contours = contour;
        }
        else
        {
            contour.nextContour = this.contours.nextContour;
            this.contours.nextContour = contour;
        }

        contour.owningPolygon = this;
        ++contourCount;
    }

    internal void IncrementVersion()
    {
        if (version == uint.MaxValue)
            version = 0;
        else
            ++version;
    }

    internal void ResetVertexLinks()
    {
        foreach (Contour contour in this)
        {
            contour.ResetVertexLinks();
        }
    }

    /// <summary>
    /// Contours enumerator.
    /// </summary>
    class PolygonEnumerator : EnumeratorBase, IEnumerator
    {
        Polygon polygon;
        Contour current;

        /// <summary>
        /// Initializes an instance of the contours enumerator.
        /// </summary>
        /// <param name="polygon">Polygon that contains contours.</param>
        public PolygonEnumerator(Polygon polygon)
            : base(polygon.version)
        {
            this.polygon = polygon;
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

        bool IEnumerator.MoveNext()
        {
            CheckVersion(polygon.version);

            if (state != EnumState.Finished)
            {
                if (state == EnumState.NotStarted)
                {
                    current = polygon.contours;
                    if (current != null)
                    {
                        state = EnumState.Running;
                        return true;
                    }
                }
                else
                {
                    // The list ends at a null nextContour.
                    current = current.nextContour;
                    if (current != null)
                        return true;
                }

                state = EnumState.Finished;
            }

            return false;
        }

        void IEnumerator.Reset()
        {
            CheckVersion(polygon.version);

            state = EnumState.NotStarted;
            current = null;
        }
    }
}
