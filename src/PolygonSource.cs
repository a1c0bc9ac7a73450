/// <summary>
/// Marks which operand a contour or vertex comes from.
/// </summary>
internal enum PolygonSource : int
{
    None = 0,
    Subject = 1,
    Clip = 2,
    /// <summary>
    /// Both equals Subject | Clip (1 | 2 = 3).
    /// </summary>
    Both = 3,
}
