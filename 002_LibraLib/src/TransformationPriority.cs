namespace LibraLib
{
    /// <summary>
    /// Chooses between EntropyRate and ForceSet priority, with Undefined as the fallback member.
    /// </summary>
    public enum TransformationPriority
    {
        EntropyRate,
        ForceSet,
        Undefined
    }
}
