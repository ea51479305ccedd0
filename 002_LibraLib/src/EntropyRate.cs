/*
 * Enumerates entropy-rate values, from Converge through CableToForces, with Undefined as the final
 * member.
 */
namespace LibraLib
{
    public enum EntropyRate
    {
        Converge,
        Stagnate,
        Diverge,
        ForcesToCable,
        ForcesToBar,
        BarToForces,
        CableToForces,
        Undefined
    }
}
