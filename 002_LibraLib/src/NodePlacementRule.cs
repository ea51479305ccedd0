/*
 * Enumerates ways to place a node, including NoNode, with Undefined last.
 */
namespace LibraLib
{
    public enum NodePlacementRule
    {
        Random,
        UserSelectedParam,
        UserSelectedPt,
        ClosestPossible,
        FurthestPossible,
        NoNode,
        Undefined
    }
}
