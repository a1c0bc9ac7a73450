/// <summary>
/// Where an edge of one operand lies against the other operand.
/// </summary>
internal enum Stage : byte
{
    /// <summary>Lies inside the other operand.</summary>
    First = 0,
    /// <summary>Lies outside the other operand.</summary>
    Second = 1,
    /// <summary>Lies on an edge of the other operand that runs the same way.</summary>
    Third = 2,
    /// <summary>Lies on an edge of the other operand that runs the other way.</summary>
    Fourth = 3,
    /// <summary>Lies on another edge of its own operand that runs the same way.</summary>
    Fifth = 4,
    /// <summary>Not classified yet.</summary>
    Sixth = 5,
}
