/// <summary>
/// Triangle formed by three vertices of a triangulated polygon.
/// </summary>
internal struct Triangle
{
    /// <summary>
    /// When a result is triangulated, the Data of these vertices is passed to
    /// IRegionBuilder.AddTriangle.
    /// </summary>
    public SweepEvent First;
    public SweepEvent Second;
    public SweepEvent Third;
}
