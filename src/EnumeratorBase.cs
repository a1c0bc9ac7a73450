/*
 * Holds an enumerator's version stamp, taken at construction, and a progress flag that starts at
 * NotStarted. ValidateCurrent throws InvalidOperationException before the first move or after the
 * last, and CheckVersion throws one when the given version differs from the stamp.
 */
using System;

internal class EnumeratorBase
{
    protected uint version;
    protected EnumeratorBase.EnumState state;
    protected EnumeratorBase(uint version)
    {
        this.version = version;
        state = EnumeratorBase.EnumState.NotStarted;
    }
    protected void ValidateCurrent()
    {
        if (state == EnumeratorBase.EnumState.NotStarted) throw new InvalidOperationException(messages[0]);
        if (state == EnumeratorBase.EnumState.Finished) throw new InvalidOperationException(messages[1]);
    }
    protected void CheckVersion(uint expectedVersion)
    {
        if (this.version != expectedVersion) throw new InvalidOperationException(messages[2]);
    }
    private static string[] messages = new string[] { "Enumeration has not started. Call MoveNext.", "Enumeration already finished.", "Collection was modified; enumeration operation may not execute." };
    protected enum EnumState
    {
        NotStarted,
        Running,
        Finished
    }
}
