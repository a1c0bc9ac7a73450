/// <summary>
/// Integer grid point with value equality, an ordering by Y and then X, and a range check against
/// the signed coordinate span given by its constants.
/// </summary>
internal struct GridPoint
{
    private const int CoordinateBits = 20;
    /// <summary>
    /// 524287 and −524288 are 2^19−1 and −2^19, the range of a 20-bit two's-complement value,
    /// matching CoordinateBits.
    /// </summary>
    public const int MaxCoordinate = 524287;
    public const int MinCoordinate = -524288;
    public int X;
    public int Y;
    public GridPoint(int x, int y)
    {
        this.X = x;
        this.Y = y;
    }
    public GridPoint(ref GridPoint other)
    {
        this.X = other.X;
        this.Y = other.Y;
    }
    public override int GetHashCode()
    {
        return this.X ^ this.Y;
    }
    public override bool Equals(object obj)
    {
        GridPoint other = (GridPoint)obj;
        return this.X == other.X && this.Y == other.Y;
    }
    /// <summary>
    /// Y decides first and X only breaks ties, so (5,1) sorts before (0,2).
    /// </summary>
    internal static int Compare(GridPoint first, GridPoint second)
    {
        if (first.Y < second.Y)
        {
            return -1;
        }
        if (first.Y > second.Y)
        {
            return 1;
        }
        if (first.X < second.X)
        {
            return -1;
        }
        if (first.X > second.X)
        {
            return 1;
        }
        return 0;
    }
    public bool IsValid()
    {
        return GridPoint.MinCoordinate <= this.X && this.X <= GridPoint.MaxCoordinate && GridPoint.MinCoordinate <= this.Y && this.Y <= GridPoint.MaxCoordinate;
    }
}
