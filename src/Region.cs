#region Using directives

using System.Collections;
using AllaDex.PolyBoolean.c20;

#endregion

/// <summary>
/// Represents a set of polygons.
/// </summary>
internal class Region : IEnumerable
{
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
        return headPolygon == null;
    }

    /// <summary>
    /// Clears set of the polygons.
    /// </summary>
    public void Clear()
    {
        while (headPolygon != null)
            UnlinkPolygon(headPolygon);

        IncrementVersion();
    }

    /// <summary>
    /// Adds polygon to the Region instance.
    /// </summary>
    /// <param name="region">Polygon that will be added.</param>
    public void AddPolygon(Polygon region)
    {
        LinkPolygon(region);
        IncrementVersion();
    }

    internal void LinkPolygon(Polygon region)
    {
        if (null != region.region)
            throw new InvalidArgumentException("Polygon already added to Region.");

        if (region != null)
        {
            if (headPolygon == null)
                headPolygon = region;
            else
            {
                region.previousPolygon = headPolygon.previousPolygon;
                region.previousPolygon.nextPolygon = region;
                region.nextPolygon = headPolygon;
                headPolygon.previousPolygon = region;
            }
        }

        region.region = this;
        ++numPolygons;
    }

    /// <summary>
    /// Removes specified polygon if presented in instance of the Region class.
    /// </summary>
    /// <param name="region">Polygon to be removed from set.</param>
    public void RemovePolygon(Polygon region)
    {
        if (this != region.OwnerRegion())
            throw new InvalidArgumentException("Polygon does not belongs this region.");

        UnlinkPolygon(region);
        IncrementVersion();
    }

    internal void UnlinkPolygon(Polygon region)
    {
        if (region == headPolygon)
            headPolygon = region.nextPolygon;

        if (region == headPolygon)
            headPolygon = null;
        else
        {
            region.previousPolygon.nextPolygon = region.nextPolygon;
            region.nextPolygon.previousPolygon = region.previousPolygon;

            region.previousPolygon = region;
            region.nextPolygon = region;
        }

        region.region = null;

        --numPolygons;
    }

    public void ExpandBounds(ref GridPoint min, ref GridPoint max)
    {
        foreach (Polygon region in this)
            region.ExpandBounds(ref min, ref max);
    }

    public void Triangulate(int seed)
    {
        foreach (Polygon region in this)
            region.Triangulate(seed);
    }

    public void ClearTriangles()
    {
        foreach (Polygon region in this)
            region.ClearTriangles();
    }

    public Region CloneAs(PolygonSource source)
    {
        Region result = new Region();

        try
        {
            foreach (Polygon region in this)
            {
                Polygon copy = region.CloneAs(source);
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

    public void AddContour(Contour contour)
    {
        Polygon holder;

        if (contour.IsPositive())
        {
            holder = new Polygon();
            LinkPolygon(holder);
        }
        else
        {
            holder = null;
            Polygon existed_holders = headPolygon;
            Polygon next_holder;

            if (existed_holders == null)
                throw new InvalidArgumentException();

            do
            {
                if (contour.IsInside(existed_holders.FirstContour()))
                    if (holder == null || existed_holders.FirstContour().IsInside(holder.FirstContour()))
                        holder = existed_holders;

                next_holder = existed_holders.nextPolygon;
                existed_holders = next_holder;
            }
            while (next_holder != headPolygon);

            if (holder == null)
                throw new InvalidArgumentException();
        }

        holder.LinkContour(contour);
    }
}
