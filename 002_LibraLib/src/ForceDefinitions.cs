/*
 * Declares three enums for force handling: the rule for indeterminacies, the rule for selecting a
 * force, and the size of a force set. Each one ends with an Undefined member.
 */
namespace LibraLib
{
    public enum ForceIndeterminaciesRule { Random, UserDefinedMagnitude, Undefined }

    /// <summary>
    /// The underlying integer values follow declaration order, so inserting a member shifts the
    /// values of every later one.
    /// </summary>
    public enum ForceSelectionRule
    {
        Random,
        MinMagnitude,
        MaxMagnitude,
        Oldest,
        Newest,
        Oldest_Newest_Bi,
        Closest,
        Furthest,
        ClosestToDomainCentroid,
        FurthestToDomainCentroid,
        ClosestToPtCloud,
        FurthestToPtCloud,
        IndexExplicit,
        ProximityToUserSelectedPoint,
        ManuallyExplicit,
        ClosestToBoundary,
        FurthestToBoundary,
        Undefined
    }

    public enum ForceSetType { Monomial, Binomial, Trinomial, Undefined }
}
