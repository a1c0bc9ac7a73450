namespace AllaDex.PolyBoolean.c20
{
    /// <summary>
    /// Represents a base type for all library exceptions.
    /// </summary>
    public abstract class Exception : System.Exception
    {
        /// <summary>
        /// Constructors are internal, so only this library raises these exceptions; callers can
        /// catch all of them through this base type.
        /// </summary>
        internal Exception()
            : base()
        {
        }

        internal Exception(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Represents a exception appears when library functions work with invalid incoming data.
    /// </summary>
    public sealed class InvalidArgumentException : Exception
    {
        /// <summary>
        /// Raised for a null iterator or builder, an unknown operation, a contour with the wrong
        /// orientation, or a part that belongs to another owner.
        /// </summary>
        internal InvalidArgumentException()
            : base()
        {
        }

        internal InvalidArgumentException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Represents a exception appears when library functions work with too big or too small coordinates.
    /// </summary>
    public sealed class CoordinateOutOfRangeException : Exception
    {
        /// <summary>
        /// Raised while reading input when a vertex lies outside
        /// Factory.MinCoordinatesValue..Factory.MaxCoordinatesValue.
        /// </summary>
        internal CoordinateOutOfRangeException()
            : base()
        {
        }

        internal CoordinateOutOfRangeException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Represents a exception appears in following situations:
    /// 1) maximal recursion level has been reached during alghorith execution;
    /// 2) undefined contour found during polygon triangulation;
    /// 3) operations order not maintained during the execution of algorithm.
    /// </summary>
    public sealed class InternalErrorException : Exception
    {
        internal InternalErrorException()
            : base()
        {
        }

        internal InternalErrorException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Represents a exception appears in situation when the polygon has too many triangles to fill it.
    /// </summary>
    public sealed class HugePolygonException : Exception
    {
        internal HugePolygonException()
            : base()
        {
        }

        internal HugePolygonException(string message)
            : base(message)
        {
        }
    }
}
