namespace LibraLib
{
    /// <summary>
    /// Enumerates node arrangements: Inbetween, Peripheral, Central, then Undefined.
    /// </summary>
    public enum TopologicalConfiguration
    {
        Inbetween,
        Peripheral,
        Central,
        Undefined
    }
}
