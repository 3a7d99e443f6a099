namespace Evrivik.RCTM.Debugging
{
    /// <summary>
    /// How much of the stack a CallstackTracer renders; a higher mode limits a lower one.
    /// </summary>
    public enum TraceMode
    {
        Callstack,
        Method
    }
}
